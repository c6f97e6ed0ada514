/*
 * Tracks screenshot clients, each tied to a window and to a list of session ids. It switches the
 * clients of a window on or off and answers whether clients exist for a session.
 */
using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface IScreenshotsClientsManager
    {
        void SetClient(string clientId, string windowId);
        void SetSessionsForClient(string clientId, List<string> sessionIds);
        void EnableClientsForWindow(string windowId, bool enable);
        bool AreClientsForSession(string sessionId);
        void RemoveClient(string clientId);
    }
}
