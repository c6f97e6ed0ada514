/*
 * Runs operations against a secret server REST client and recovers from their failures by retrying
 * or by fetching a new connection. A connection comes either from SetConnection or from
 * InitializeRepositoryAsync, which gets a shared one from the connection manager; reconnecting on
 * auth or network errors works only after the second. Client rebinds the single REST API instance
 * to the current connection, so operations that read it use any replacement connection.
 */
using Autofac.Features.OwnedInstances;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Exceptions;

namespace Mappings
{
    class SecretRepositoryAccessor : IRetryingSecretServerConnection
    {
        private const int MaxRetryCount = 3;
        /// <summary>
        /// This is the pause before each retry after a network error.
        /// </summary>
        private const int RetryDelayMilliseconds = 1000;

        private readonly ISecretServerConnectionManager connectionManager;
        private readonly ISecretServerRestApi restApi;

        /// <summary>
        /// Set by InitializeRepositoryAsync. It is null if the value passed there is not a
        /// SecretServerRepository, and it is what every reconnect passes to the connection manager.
        /// </summary>
        private SecretServerRepository repository;
        private ISecretServerConnection connection;
        /// <summary>
        /// The auth and network reconnect paths rethrow the original exception while this is false.
        /// </summary>
        private bool isRepositoryInitialized;

        public SecretRepositoryAccessor(ISecretServerConnectionManager connectionManager, Owned<ISecretServerRestApi> restApi)
        {
            this.connectionManager = connectionManager;
            this.restApi = restApi.Value;
        }
        


        public void SetConnection(ISecretServerConnection connection)
        {
            this.connection = connection;
            // A connection given directly has no repository behind it, so clearing the flag stops
            // reconnect paths from asking the manager for another.
            this.isRepositoryInitialized = false;
        }

        public async Task InitializeRepositoryAsync(SecretRepository repository)
        {
            this.repository = repository as SecretServerRepository;
            connection = await connectionManager.GetSharedConnection(this.repository).ConfigureAwait(false);
            isRepositoryInitialized = true;
        }

        
        public ISecretServerConnection Connection
        {
            get
            {
                return connection;
            }
        }

        public ISecretServerRestApi Client
        {
            get
            {
                if (connection == null)
                {
                    throw new InvalidOperationException();
                }
                // Rebinding on every access lets an operation that reads Client pick up a
                // connection replaced during recovery.
                restApi.HttpClient = connection.HttpClient;              
                return restApi;
            }            
        }

        void IRetryingSecretServerConnection.Initialize(ISecretServerConnection connection)
        {
            SetConnection(connection);
        }

        Task IRetryingSecretServerConnection.ConfigureRepository(SecretRepository repository)
        {
            return InitializeRepositoryAsync(repository);
        }

        ISecretServerRestApi IRetryingSecretServerConnection.RestClient
        {
            get
            {
                return Client;
            }
        }

        Task<TResult> IRetryingSecretServerConnection.ExecuteWithRetry<TResult>(Func<Task<TResult>> operation, Stopwatch elapsedTimer)
        {
            return RetryWithTimeoutAsync<TResult>(operation, elapsedTimer);
        }

        public async Task<TResult> RetryWithTimeoutAsync<TResult>(Func<Task<TResult>> operation, Stopwatch elapsedTimer = null)
            where TResult : class
        {
            // Only the outermost call creates the timer. Recursive retries reuse it, so the
            // 30-second limit covers all attempts and delays together.
            if (elapsedTimer == null)
            {
                elapsedTimer = new Stopwatch();
                elapsedTimer.Start();
            }

            TResult result;

            try
            {
                result = await operation().ConfigureAwait(false);
            }
            catch(RequestAuthErrorException authException)
            {
                // An auth error gets one retry, on a connection fetched with the second flag
                // cleared. A failure on that retry propagates.
                result = await RetryAfterAuthErrorAsync<TResult>(operation, authException).ConfigureAwait(false);
            }
            catch (RequestNetworkErrorException networkException)
            {
                // The timer is restarted before the delay, so waiting counts toward the limit.
                // Example: an operation that fails at once uses about 1000 ms per round, so after
                // about 30 rounds the elapsed time reaches 30000 ms and ReconnectAsync runs
                // instead.
                elapsedTimer.Stop();
                if (elapsedTimer.ElapsedMilliseconds < 30000)
                {
                    elapsedTimer.Start();
                    await Task.Delay(RetryDelayMilliseconds);
                    result = await RetryWithTimeoutAsync<TResult>(operation, elapsedTimer);
                }
                else
                {
                    result = await ReconnectAsync<TResult>(operation, networkException).ConfigureAwait(false);
                }
            }
            catch(ConnectionReconnectingException reconnectingException)
            {
                // This path does not check the initialized flag. It fetches the shared connection
                // and reruns the operation once.
                connection = await connectionManager.GetSharedConnection(repository).ConfigureAwait(false);
                result = await operation().ConfigureAwait(false);
            }
            finally
            {
                // Stops the timer on success and on failure, including a timer passed in by the
                // caller.
                elapsedTimer.Stop();
            }
                       
            return result;  
        }

        private async Task<TResult> ReconnectAsync<TResult>(Func<Task<TResult>> operation, Exception exception)
            where TResult : class
        {
            if (!isRepositoryInitialized)
            {
                throw exception;
            }

            // Both flags are set here, unlike the auth path. The operation then reruns once, and
            // any new exception propagates.
            connection = await connectionManager.GetSharedConnection(repository, true, true).ConfigureAwait(false);
            var result = await operation().ConfigureAwait(false);
            return result;
        }


        private async Task<TResult> RetryAfterAuthErrorAsync<TResult>(Func<Task<TResult>> operation, Exception exception)
            where TResult : class
        {
            if (!isRepositoryInitialized)
            {
                throw exception;
            }

            connection = await connectionManager.GetSharedConnection(repository, true, false).ConfigureAwait(false);
            var result = await operation().ConfigureAwait(false);
            return result;
        }

        private async Task<TResult> RetryWithSharedConnectionAsync<TResult>(Func<Task<TResult>> operation, Exception exception)
            where TResult : class
        {
            if (!isRepositoryInitialized)
            {
                throw exception;
            }

            connection = await connectionManager.GetSharedConnection(repository).ConfigureAwait(false);
            var result = await operation().ConfigureAwait(false);
            return result;
        }

        private async Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> operation)
            where TResult : class
        {
            var result = await operation().ConfigureAwait(false);
            return result;
        }
    }
}
