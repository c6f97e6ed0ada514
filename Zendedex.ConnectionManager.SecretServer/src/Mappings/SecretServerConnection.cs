/*
 * Holds the state of one Secret Server repository connection: the HTTP client and handler, token
 * values and timestamps, user, settings and flags. The public HttpClient getter throws when the
 * connection is not published or is reconnecting. InternalHttpClient reads and writes the same
 * field without those checks. Close disposes the handler and the client and clears both
 * references.
 */
using System;
using System.Net.Http;
using System.Threading;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Mappings
{
    internal class SecretServerConnection : ISecretServerConnection
    {
        /// <summary>
        /// This semaphore has one slot, so at most one holder can have it at a time; nothing in
        /// this class acquires it.
        /// </summary>
        public readonly SemaphoreSlim ConnectionLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// These fields are volatile so that reads from other threads see the latest client and
        /// flags without taking ConnectionLock.
        /// </summary>
        private volatile HttpClient _client;

        private volatile bool _authorized;
        private volatile bool _reconnecting;

        public HttpClient HttpClient
        {
            get
            {
                // The published check comes first, so an unpublished connection reports
                // unpublished even while it is reconnecting.
                if (!_authorized)
                    throw new ConnectionUnpublishedException(Repository.Name);
                if (_reconnecting)
                    throw new ConnectionReconnectingException(Repository.Name);
                return _client;
            }
            set => _client = value;
        }

        internal HttpClient InternalHttpClient
        {
            get => _client;
            set => _client = value;
        }

        public bool IsPublished
        {
            get => _authorized;
            set => _authorized = value;
        }

        public bool IsReconnecting
        {
            get => _reconnecting;
            set => _reconnecting = value;
        }


        public HttpClientHandler HttpClientHandler { get; set; }

        public DateTime? TokenExpiresOn { get; set; }

        public DateTime TokenCreatedOn { get; set; }


        public SecretServerRepository Repository { get; set; }

        public SecretUser User { get; set; }

        public string RefreshToken { get; set; }

        public string AccessToken { get; set; }

        public ConnectionManagerSettings ConnectionManagerSettings { get; set; }

        public bool InteractiveConnectWasUsed { get; set; }

        public bool UsedStoredCredentials { get; set; }
        
        public bool BypassHttpsErrors { get; internal set; }

        public Uri BaseUrl { get; internal set; }

        public void Close()
        {
            try
            {
                HttpClientHandler?.Dispose();
                _client?.Dispose();
            }
            finally
            {
                // This runs even if a Dispose call throws, so both references are cleared either
                // way.
                HttpClientHandler = null;
                _client = null;
            }
        }

        public bool IsSecretStateMethodAllowed { get; set; }
        
        public int GetSecretLaunchersMethodVersion { get; set; }
    }
}
