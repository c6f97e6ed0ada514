/*
 * Tracks screenshot clients by client id, each tied to a window, a set of session ids and an
 * enabled flag. SetClient and SetSessionsForClient both create the entry if it is missing, so they
 * may be called in either order. Enabling is switched per window, and AreClientsForSession reports
 * whether any enabled client lists a given session.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal class ScreenshotsClientsManager : IScreenshotsClientsManager
    {
        private readonly ConcurrentDictionary<string, Client> _clients = new ConcurrentDictionary<string, Client>();

        internal class Client
        {
            public Client(string clientId, string windowId, List<string> sessionIds)
            {
                ClientId = clientId;
                WindowId = windowId;
                SessionIds = sessionIds;
                IsEnabled = true;
            }

            public string WindowId { get; set; }
            public string ClientId { get; set; }
            public bool IsEnabled { get; set; }
            public Dictionary<string, string> Sessions { get; set; }
            /// <summary>
            /// Write-only setter that turns the list into a dictionary keyed by session id for fast
            /// lookup; null gives an empty map, and a duplicate id makes ToDictionary throw.
            /// </summary>
            public List<string> SessionIds { set => Sessions = value?.ToDictionary(x => x) ?? new Dictionary<string, string>(); }
        }

        public bool AreClientsForSession(string sessionId)
        {
            // Sessions is never null here because the constructor always goes through the
            // SessionIds setter.
            return _clients.Any(x => x.Value.IsEnabled && x.Value.Sessions.ContainsKey(sessionId));
        }

        public void EnableClientsForWindow(string windowId, bool enable)
        {
            // Clients created by SetSessionsForClient before SetClient have a null WindowId and
            // only match a null windowId.
            _clients.Values
                .Where(x => x.WindowId == windowId)
                .ToList()
                .ForEach(x => x.IsEnabled = enable);
        }

        public void RemoveClient(string clientId)
        {
            _clients.TryRemove(clientId, out _);
        }

        public void SetClient(string clientId, string windowId)
        {
            // An existing client keeps its sessions and enabled flag; a new one starts enabled
            // with no sessions.
            if (_clients.TryGetValue(clientId, out var client))
                client.WindowId = windowId;
            else
                _clients[clientId] = new Client(clientId, windowId, null);
        }

        public void SetSessionsForClient(string clientId, List<string> sessionIds)
        {
            // An existing client keeps its window and enabled flag; a new one starts enabled with
            // no window.
            if (_clients.TryGetValue(clientId, out var client))
                client.SessionIds = sessionIds;
            else
                _clients[clientId] = new Client(clientId, null, sessionIds);
        }
    }
}
