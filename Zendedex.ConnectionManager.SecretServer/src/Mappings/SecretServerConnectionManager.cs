/*
 * Keeps one shared, authenticated Secret Server connection per repository id in a concurrent
 * dictionary and hands it out to callers, building it on first use and re-authenticating it when
 * asked or when its token has expired. GetSharedConnection is the entry point. CreateNewConnection
 * builds missing entries under the collection-wide semaphore, and RefreshToken repairs existing
 * ones under each connection's own ConnectionLock. Both end in ConnectToSecretServer, which first
 * authenticates with credentials or a token and then rebuilds the HTTP client with a bearer token
 * to read the user, version, license and settings. When stored credentials cannot be used, the
 * flows fall back to the interactive assistant, and a failed refresh removes and closes the entry
 * and publishes a RepositoryDisconnectedMessage.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Messages;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;
using Autofac;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;

namespace Mappings
{
    internal class SecretServerConnectionManager : ISecretServerConnectionManager
    {
        private const string OneTimePasscodeTwoFactorCodeHeader = "OTP";
        private const string YesTwoFactorCodeHeader = "push";
        private const string YesCallMeTwoFactorCodeHeader = "phone";
        private readonly IMapper _mapper;
        private readonly ILifetimeScope _rootLifetimeScope;
        private readonly ISecretServerConnectAssistance _secretServerConnectAssistance;
        private readonly IMvxMessenger _mvxMessenger;
        private readonly ITlsValidatonManager _tlsValidatonManager;
        private readonly IMvxLog _log;
        /// <summary>
        /// Serializes changes to the dictionary made by CreateNewConnection and PublishConnection,
        /// so two callers cannot both build and store a connection for the same id; per-connection
        /// work uses each connection's ConnectionLock instead.
        /// </summary>
        private readonly SemaphoreSlim _collectionSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The subscription is stored in a field so that it stays alive as long as the manager
        /// does.
        /// </summary>
        private readonly MvxSubscriptionToken _localStorageUnloadedToken;
        /// <summary>
        /// Keyed by repository Id; not readonly because HandleLocalStorageUnloadedMessage swaps in
        /// a whole new instance.
        /// </summary>
        private ConcurrentDictionary<string, SecretServerConnection> _secretServerconnectionList = new ConcurrentDictionary<string, SecretServerConnection>();

        public SecretServerConnectionManager(ILifetimeScope rootLifetimeScope,
            IMapper mapper,
            IMvxMessenger mvxMessenger,
            ISecretServerConnectAssistance secretServerConnectAssistance,
            ITlsValidatonManager tlsValidatonManager,
            IMvxLogProvider mvxLogProvider)
        {
            _mapper = mapper;
            _rootLifetimeScope = rootLifetimeScope;
            _secretServerConnectAssistance = secretServerConnectAssistance;
            _mvxMessenger = mvxMessenger;
            _tlsValidatonManager = tlsValidatonManager;
            _log = mvxLogProvider.GetLogFor<SecretServerConnectionManager>();

            // The handler runs on the main thread, so the dictionary swap happens there and not on
            // the thread that published the message.
            _localStorageUnloadedToken = _mvxMessenger.SubscribeOnMainThread<LocalStorageUnloadedMessage>(HandleLocalStorageUnloadedMessage);
        }

        private void HandleLocalStorageUnloadedMessage(LocalStorageUnloadedMessage obj)
        {
            // Replaces the dictionary rather than clearing it; a caller that already fetched a
            // connection keeps its object, but later lookups miss and rebuild.
            _secretServerconnectionList = new ConcurrentDictionary<string, SecretServerConnection>();
        }

        /// <summary>
        /// Returns the dictionary's current instance for the repository: it builds one if it is
        /// absent, refreshes it if forced or expired, or waits out a refresh already running.
        /// forceReconnect with no existing entry counts as unpublished instead of creating one.
        /// </summary>
        public async Task<ISecretServerConnection> GetSharedConnection(SecretServerRepository repository, bool forceReconnect, bool isNetworkFailure)
        {
            // A repository without a URL can never be connected, so this fails before any lookup
            // or lock.
            if (string.IsNullOrEmpty(repository.Url)) throw new InvalidOperationException();

            // Taken before any waiting, so RefreshToken can tell whether another caller refreshed
            // the token after this request began.
            var startDateTime = DateTime.Now;

            if (!_secretServerconnectionList.TryGetValue(repository.Id, out var connection))
            {
                if (forceReconnect) throw new ConnectionUnpublishedException(repository.Name);
                await CreateNewConnection(repository).ConfigureAwait(false);
            }
            else if (forceReconnect
                     || (connection.TokenExpiresOn.HasValue && DateTime.Now >= connection.TokenExpiresOn))
            {
                await RefreshToken(connection, startDateTime, isNetworkFailure).ConfigureAwait(false);
            }
            else if (connection.IsReconnecting)
            {
                // Acquiring and at once releasing the lock only waits for the refresh in progress
                // to finish; the entry is then looked up again because a failed refresh removes
                // it.
                await connection.ConnectionLock.WaitAsync();
                connection.ConnectionLock.Release();
                if (!_secretServerconnectionList.TryGetValue(repository.Id, out connection) || !connection.IsPublished)
                    throw new ConnectionUnpublishedException(repository.Name);
            }

            // Looked up again in every branch because CreateNewConnection and RefreshToken may
            // store or remove a different instance while this call awaits.
            if (!_secretServerconnectionList.TryGetValue(repository.Id, out connection)) throw new InvalidOperationException();
            return connection;
        }

        /// <summary>
        /// Builds a standalone connection that is never put in the dictionary; it becomes shared
        /// only if the caller passes it to PublishConnection.
        /// </summary>
        public async Task<ISecretServerConnection> CreateOwnConnection(SecretServerRepository repository)
        {
            var secretServerConnectionDetails = new SecretServerConnection();
            await ConnectToSecretServer(repository, secretServerConnectionDetails, false).ConfigureAwait(false);
            return secretServerConnectionDetails;
        }

        public async Task UnpublishConnection(SecretServerRepository repository)
        {
            // Removing the entry before taking the lock means new GetSharedConnection calls miss
            // it at once, while a refresh that holds the lock finishes first.
            if (_secretServerconnectionList.TryRemove(repository.Id, out var connectionToClose))
            {
                // Waiting on ConnectionLock keeps Close from running in the middle of a
                // RefreshToken on the same connection.
                await connectionToClose.ConnectionLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    connectionToClose.IsPublished = false;
                    try
                    {
                        // A failure while closing is ignored so the unpublish still completes and
                        // the lock is released.
                        connectionToClose.Close();
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    connectionToClose.ConnectionLock.Release();
                }
            }
        }

        /// <summary>
        /// Stores a connection built by CreateOwnConnection as the shared entry for the repository,
        /// closing and unpublishing any connection that was there before.
        /// </summary>
        public async Task PublishConnection(SecretServerRepository repository, ISecretServerConnection secretServerConnection)
        {
            await _collectionSemaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // The cast assumes the instance came from this manager, as CreateOwnConnection's
                // result does; any other ISecretServerConnection implementation throws
                // InvalidCastException.
                var connection = (SecretServerConnection)secretServerConnection;

                if (connection.Repository.Id != null &&
                    _secretServerconnectionList.TryRemove(repository.Id, out var localConnection))
                {
                    // The old connection's lock is held while it is closed and replaced, so a
                    // refresh on it cannot finish in between and work on a closed client.
                    await localConnection.ConnectionLock.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        localConnection.IsPublished = false;
                        try
                        {
                            localConnection.Close();
                        }
                        catch
                        {
                        }

                        _secretServerconnectionList[repository.Id] = connection;
                    }
                    finally
                    {
                        localConnection.ConnectionLock.Release();
                    }
                }
                else
                {
                    connection.IsPublished = true;
                    // A mapped copy of the repository is stored with PinCode cleared, so a
                    // one-time code is never kept with the shared connection.
                    connection.Repository = _mapper.Map<SecretServerRepository, SecretServerRepository>(repository);
                    connection.Repository.PinCode = null;
                    _secretServerconnectionList[repository.Id] = connection;
                }
            }
            finally
            {
                _collectionSemaphore.Release();
            }
        }

        /// <summary>
        /// Asks the server for the current user through the connection's client and reports true
        /// only when that id equals the one recorded at connect time; any exception, including a
        /// failed cast, yields false.
        /// </summary>
        public async Task<bool> CheckConnection(ISecretServerConnection secretServerConnection)
        {
            try
            {
                var connection = (SecretServerConnection)secretServerConnection;
                var user = await GetCurrentUser(connection.InternalHttpClient).ConfigureAwait(false);
                // The server's id is converted to a string before comparing, and a null response
                // makes the comparison false.
                return connection.User.Id == user?.Id.ToString();
            }
            catch
            {
                return false;
            }
        }

        public Task<string> CreateSecretServerLoginUsingTokenUrl(SecretServerRepository repository)
        {
            if (!_secretServerconnectionList.TryGetValue(repository.Id, out var secretServerConnection))
            {
                throw new ConnectionUnpublishedException(repository.Name);
            }
            // The URL is built from BaseUrl, so it includes the appended API path segment,
            // followed by /login/default.aspx and the access token as the token query value.
            return Task.FromResult($"{secretServerConnection.BaseUrl}/login/default.aspx?token={secretServerConnection.AccessToken}");
        }

        /// <summary>
        /// The assistant's result is cast with as, so an implementation that is not a
        /// SecretServerConnection comes back as null.
        /// </summary>
        private async Task<SecretServerConnection> InteractiveConnectToSecretServer(SecretServerRepository repository)
        {
            var connection = await _secretServerConnectAssistance.CreateConnectionWithCustomerAssistance(repository).ConfigureAwait(false);
            return connection as SecretServerConnection;
        }

        /// <summary>
        /// Re-authenticates a published connection in place while holding its ConnectionLock. Any
        /// failure removes and closes the entry, announces the disconnect and rethrows to the
        /// caller.
        /// </summary>
        private async Task RefreshToken(SecretServerConnection secretServerConnection, DateTime requestDateTime, bool isNetworkFailure)
        {
            // The lock is kept in a local variable because secretServerConnection is reassigned
            // from the dictionary below, and the same lock that was taken must be released.
            var connectionLock = secretServerConnection.ConnectionLock;
            await connectionLock.WaitAsync();

            try
            {
                var repository = secretServerConnection.Repository;
                // The connection may have been unpublished or replaced while this call waited on
                // the lock, so the dictionary's current instance is used and a missing or
                // unpublished entry fails.
                if (!_secretServerconnectionList.TryGetValue(repository.Id, out secretServerConnection) || !secretServerConnection.IsPublished) throw new ConnectionUnpublishedException(repository.Name);

                // token refreshed on another thread/call while waiting for the semaphore
                if (secretServerConnection.TokenCreatedOn > requestDateTime)
                {
                    return;
                }

                // Set before authenticating so that concurrent GetSharedConnection calls take the
                // waiting branch; each successful path below sets it back to false.
                secretServerConnection.IsReconnecting = true;

                try
                {
                    // Order of attempts: the assistant's network-failure handling, then the
                    // refresh token, then an interactive login when CanTryTokenForRefreshToken
                    // says stored data cannot be used, and otherwise a login with the stored
                    // credentials.
                    if (isNetworkFailure)
                    {
                        await HandleNetworkFailure(repository, secretServerConnection).ConfigureAwait(false);
                    }
                    else if (!string.IsNullOrEmpty(secretServerConnection.RefreshToken))
                    {
                        await ReauthenticateSession(repository, secretServerConnection).ConfigureAwait(false);
                    }
                    else if (CanTryTokenForRefreshToken(repository))
                    {
                        await LoginInteractively(repository, secretServerConnection).ConfigureAwait(false);
                    }
                    else
                    {
                        secretServerConnection.UsedStoredCredentials = true;
                        await ReconnectSession(repository, secretServerConnection).ConfigureAwait(false);
                    }

                    // Even after a successful silent login, the user is prompted when the server's
                    // settings do not allow saving credentials and the login used stored ones.
                    if (!secretServerConnection.ConnectionManagerSettings.AllowSavingSecretServerCredentials &&
                        secretServerConnection.UsedStoredCredentials &&
                        !secretServerConnection.InteractiveConnectWasUsed)
                    {
                        await LoginInteractively(repository, secretServerConnection).ConfigureAwait(false);
                    }

                    ((SecretRepository)secretServerConnection.Repository).IsLocked = false;
                    ((SecretRepository)secretServerConnection.Repository).IsUnlocking = false;
                    // Only after authentication succeeds is the repository marked as unlocked and
                    // the updated repository handed to the assistant.
                    await _secretServerConnectAssistance.UpdateSecretServerConnectionAndApplySettings(secretServerConnection.Repository);
                }
                catch (Exception ex)
                {
                    // Runs for any exception, including one thrown by the assistant or an
                    // interactive login, so a failed refresh never leaves a half-authenticated
                    // entry in the dictionary.
                    if (_secretServerconnectionList.TryRemove(repository.Id, out var removedConnection))
                    {
                        removedConnection.IsPublished = false;
                        try
                        {
                            removedConnection.Close();
                        }
                        catch
                        {
                        }
                    }
                    _mvxMessenger.Publish(new RepositoryDisconnectedMessage(this, repository.Id));
                    // Rethrown after the cleanup so GetSharedConnection's caller sees the original
                    // error.
                    throw;
                }
            }
            finally
            {
                connectionLock.Release();
            }
        }

        private async Task HandleNetworkFailure(SecretServerRepository repository, SecretServerConnection connection)
        {
            // The assistant decides whether it dealt with the failure; otherwise the user is asked
            // to log in again.
            var handled = await _secretServerConnectAssistance.ProcessNetworkFailure(connection, repository).ConfigureAwait(false);
            if (handled)
            {
                connection.IsReconnecting = false;
            }
            else
            {
                await LoginInteractively(repository, connection).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Tries the stored refresh token first. If that throws, it falls back to an interactive
        /// login or a stored-credential login, chosen the same way as in RefreshToken.
        /// </summary>
        private async Task ReauthenticateSession(SecretServerRepository repository, SecretServerConnection connection)
        {
            try
            {
                // Passing true skips TLS validation and makes ConnectToSecretServer use the
                // refresh token rather than the username and password.
                await ConnectToSecretServer(repository, connection, true);
                connection.IsReconnecting = false;
            }
            catch (Exception)
            {
                if (CanTryTokenForRefreshToken(repository))
                {
                    await LoginInteractively(repository, connection).ConfigureAwait(false);
                }
                else
                {
                    await ReconnectSession(repository, connection).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Logs in again with the stored username, password or token, and asks the user
        /// interactively if that throws.
        /// </summary>
        private async Task ReconnectSession(SecretServerRepository repository, SecretServerConnection connection)
        {
            try
            {
                await ConnectToSecretServer(repository, connection, false);
                connection.IsReconnecting = false;
            }
            catch (Exception)
            {
                await LoginInteractively(repository, connection);
            }
        }

        /// <summary>
        /// Gets a connection from the assistant and copies its user, HTTP client and token fields
        /// onto the existing object, so the instance already stored in the dictionary stays the one
        /// that callers receive.
        /// </summary>
        private async Task LoginInteractively(SecretServerRepository repository, SecretServerConnection connection)
        {
            var newConnection = await InteractiveConnectToSecretServer(repository);
            connection.InteractiveConnectWasUsed = true;
            connection.IsReconnecting = false;
            // A new SecretUser is built from the interactive connection's user rather than sharing
            // that object.
            connection.User = new SecretUser { Id = newConnection.User.Id, Name = newConnection.User.Name, Email = newConnection.User.Email };
            connection.HttpClient = newConnection.HttpClient;
            connection.TokenCreatedOn = newConnection.TokenCreatedOn;
            connection.TokenExpiresOn = newConnection.TokenExpiresOn;
            connection.RefreshToken = newConnection.RefreshToken;
            connection.AccessToken = newConnection.AccessToken;
        }

        /// <summary>
        /// Builds and stores the shared connection for a repository that had none. It rechecks the
        /// dictionary after acquiring the semaphore because another caller may have created the
        /// entry while this one waited.
        /// </summary>
        private async Task CreateNewConnection(SecretServerRepository repository)
        {
            await _collectionSemaphore.WaitAsync();
            try
            {
                if (_secretServerconnectionList.TryGetValue(repository.Id, out var connection))
                {
                    return;
                }

                // When CanTryTokenForRefreshToken is true (no password, two-factor on, or no
                // stored token), a silent login cannot succeed, so the user is asked straight
                // away.
                if (CanTryTokenForRefreshToken(repository))
                {
                    connection = await InteractiveConnectToSecretServer(repository).ConfigureAwait(false);
                    connection.InteractiveConnectWasUsed = true;
                }
                else
                {
                    // UsedStoredCredentials is set so that the settings check below can force a
                    // prompt when the server does not allow saved credentials.
                    connection = new SecretServerConnection { UsedStoredCredentials = true, };
                    try
                    {
                        await ConnectToSecretServer(repository, connection, false).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        // Any failure of the stored-credential login, including a failed TLS check
                        // or a version or license error, falls back to the interactive assistant.
                        connection = await InteractiveConnectToSecretServer(repository).ConfigureAwait(false);
                        connection.InteractiveConnectWasUsed = true;
                    }
                }

                if (!connection.ConnectionManagerSettings.AllowSavingSecretServerCredentials && connection.UsedStoredCredentials && !connection.InteractiveConnectWasUsed)
                {
                    connection = await InteractiveConnectToSecretServer(repository).ConfigureAwait(false);
                }

                ((SecretRepository)connection.Repository).IsLocked = false;
                ((SecretRepository)connection.Repository).IsUnlocking = false;
                await _secretServerConnectAssistance.UpdateSecretServerConnectionAndApplySettings(connection.Repository);
                connection.IsPublished = true;
                // The entry is stored only after everything above succeeds, so an exception leaves
                // the dictionary without an entry for this repository.
                _secretServerconnectionList[repository.Id] = connection;
            }
            finally
            {
                _collectionSemaphore.Release();
            }
        }

        /// <summary>
        /// Authenticates a connection and fills its client, user, version flags, settings,
        /// sanitized repository copy and token fields. With forceReconnect set it skips TLS
        /// validation and uses the stored refresh token.
        /// </summary>
        private async Task ConnectToSecretServer(SecretServerRepository repository, SecretServerConnection connectionDetails, bool forceReconnect = false)
        {
            // The API path segment is appended only when the URL does not already end with it, so
            // a repository URL that ends in /PasswordGeneratorCLV2 is used unchanged.
            connectionDetails.BaseUrl = new Uri(!repository.Url.EndsWith("/PasswordGeneratorCLV2")
                ? repository.Url + "/PasswordGeneratorCLV2"
                : repository.Url);

            // TLS is validated only on a first https connect, not during reconnects or
            // refresh-token logins, and its result decides BypassHttpsErrors for the HTTP clients
            // built below.
            if (connectionDetails.BaseUrl.Scheme == Uri.UriSchemeHttps && !connectionDetails.IsReconnecting &&
                !forceReconnect)
            {
                var tlsResponse = await _tlsValidatonManager.Validate(repository.Url).ConfigureAwait(false);
                if (tlsResponse.IsSuccess)
                {
                    connectionDetails.BypassHttpsErrors = tlsResponse.BypassHttpsErrors;
                }
                else
                {
                    // A failed validation ends the connect as a cancellation rather than an
                    // authentication error.
                    throw new OperationCanceledException();
                }
            }

            TokenResponse tempToken = null;

            switch (repository.AuthType)
            {
                case SecretServerAuthType.UsernameAndPassword:
                    if (forceReconnect)
                    {
                        SetHttpClient(connectionDetails, repository, true);
                        // The true flag keeps SetHttpClient from stretching the timeout for push
                        // or phone two-factor on refresh-token requests.
                        tempToken = await TokenUsingRefreshToken(connectionDetails.InternalHttpClient, connectionDetails.RefreshToken);
                    }
                    else
                    {
                        SetHttpClient(connectionDetails, repository, false);
                        tempToken = await TokenUsingUsernameAndPassword(connectionDetails.InternalHttpClient, repository);
                    }

                    break;

                case SecretServerAuthType.Token:
                    if (forceReconnect && !string.IsNullOrEmpty(connectionDetails.RefreshToken))
                    {
                        SetHttpClient(connectionDetails, repository, true);
                        try
                        {
                            tempToken = await TokenUsingRefreshToken(connectionDetails.InternalHttpClient, connectionDetails.RefreshToken);
                            _log.Debug("RefreshToken worked correctly.");
                        }
                        catch (Exception ex)
                        {
                            _log.Debug($"RefreshToken didn't work... Exception: {ex.Message}");
                            throw;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(repository.Token?.AccessToken)) throw new InvalidOperationException();
                        _log.Debug("Using stored token.");
                        // A stored token is not checked against the server here; it is first
                        // tested by the GetCurrentUser call below, which uses it as the bearer
                        // token.
                        tempToken = new TokenResponse { access_token = repository.Token.AccessToken, refresh_token = repository.Token.RefreshToken };
                    }
                    break;

                default:
                    throw new NotSupportedException();
            }

            // Replaces the client used for authentication with one that carries the bearer token
            // and no two-factor header; every later call in this method uses it.
            SetHttpClient(connectionDetails, tempToken.access_token);
            var user = await GetCurrentUser(connectionDetails.InternalHttpClient);
            var version = await GetSecretServerVersion(connectionDetails.InternalHttpClient);
            // The version text is used only in the log line below.
            var versionString = version == null ? "null (for users with subscription it should be supported)" : $"{version.Major}.{version.Minor}.{version.Build}";
            _log.Warn($"Connected to server ({repository.Id}) -> Secret Server: {repository.Url} with version ({versionString})");

            SetApiMethodsExistsVersionValues(connectionDetails, version);

            // The stored repository is a mapped copy with PinCode and Token cleared; the tokens
            // live only on the connection.
            var newRepository = _mapper.Map<SecretServerRepository, SecretServerRepository>(repository);
            newRepository.PinCode = null;
            newRepository.Token = null;

            connectionDetails.IsPublished = true;
            connectionDetails.User = _mapper.Map<SecretUser>(user);
            connectionDetails.ConnectionManagerSettings = await GetConnectionManagerSettings(connectionDetails.InternalHttpClient);

            newRepository.ConnectionManagerSettings = connectionDetails.ConnectionManagerSettings;

            // Username and password are kept only when the server allows saving credentials and
            // the repository opted to store them locally; otherwise both are cleared.
            if (!newRepository.ConnectionManagerSettings.AllowSavingSecretServerCredentials || !newRepository.StoreCredentialsInLocalStorage)
            {
                newRepository.UserName = null;
                newRepository.Password = null;
            }

            connectionDetails.Repository = newRepository;
            connectionDetails.TokenCreatedOn = DateTime.Now;
            // TokenExpiresOn is cleared, so GetSharedConnection's expiry check does not fire for a
            // connection built here.
            connectionDetails.TokenExpiresOn = null;
            connectionDetails.RefreshToken = tempToken.refresh_token;
            connectionDetails.AccessToken = tempToken.access_token;
        }

        /// <summary>
        /// Returns true when the stored data cannot log in silently, so an interactive login is
        /// needed. For username and password that means no password or any two-factor type other
        /// than None; for a token it means no stored access token.
        /// </summary>
        private bool CanTryTokenForRefreshToken(SecretServerRepository repository)
        {
            var result = false;
            switch (repository.AuthType)
            {
                case SecretServerAuthType.UsernameAndPassword:
                    result = string.IsNullOrEmpty(repository.Password) || repository.TwoFactorAuthType != SecretServerTwoFactorAuthType.None;
                    break;
                case SecretServerAuthType.Token:
                    result = string.IsNullOrEmpty(repository.Token?.AccessToken);
                    break;
                default:
                    throw new NotSupportedException();
            }

            return result;
        }

        /// <summary>
        /// Builds the client used to authenticate. It calls Close on the connection first, sets a
        /// 30-second timeout and JSON Accept, and adds the OTP header for the repository's
        /// two-factor type.
        /// </summary>
        private void SetHttpClient(SecretServerConnection connectionDetails, SecretServerRepository repository, bool isClosing)
        {
            connectionDetails.Close();
            HttpClient httpClient = null;
            if (connectionDetails.BypassHttpsErrors)
            {
                connectionDetails.HttpClientHandler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, cetChain, policyErrors) => true, };
                httpClient = new HttpClient(connectionDetails.HttpClientHandler);
            }
            else
            {
                httpClient = new HttpClient();
            }

            httpClient.BaseAddress = connectionDetails.BaseUrl;
            httpClient.Timeout = new TimeSpan(0, 0, 30);

            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            switch (repository.TwoFactorAuthType)
            {
                case SecretServerTwoFactorAuthType.Code:
                    // Code two-factor needs the PIN entered for this login; without one the
                    // request cannot be built, so it fails before any network call.
                    if (string.IsNullOrEmpty(repository.PinCode)) throw new InvalidOperationException();
                    httpClient.DefaultRequestHeaders.Add("OTP", repository.PinCode);
                    break;
                case SecretServerTwoFactorAuthType.Push:
                    // Push and phone approval can take minutes, so the timeout is raised to 5
                    // minutes unless isClosing is set, as it is for refresh-token logins.
                    if (!isClosing) httpClient.Timeout = new TimeSpan(0, 5, 0);
                    httpClient.DefaultRequestHeaders.Add("OTP", YesTwoFactorCodeHeader);
                    break;
                case SecretServerTwoFactorAuthType.Phone:
                    if (!isClosing) httpClient.Timeout = new TimeSpan(0, 5, 0);
                    httpClient.DefaultRequestHeaders.Add("OTP", YesCallMeTwoFactorCodeHeader);
                    break;
            }

            connectionDetails.InternalHttpClient = httpClient;
        }

        /// <summary>
        /// Builds the client for API calls after login, with the same base address, timeout and
        /// handler choice as the overload above, plus a Bearer Authorization header and no OTP
        /// header.
        /// </summary>
        private void SetHttpClient(SecretServerConnection connectionDetails, string bearerToken)
        {
            connectionDetails.Close();
            HttpClient httpClient = null;
            if (connectionDetails.BypassHttpsErrors)
            {
                connectionDetails.HttpClientHandler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, cetChain, policyErrors) => true, };
                httpClient = new HttpClient(connectionDetails.HttpClientHandler);
            }
            else
            {
                httpClient = new HttpClient();
            }

            httpClient.BaseAddress = connectionDetails.BaseUrl;
            httpClient.Timeout = new TimeSpan(0, 0, 30);

            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);

            connectionDetails.InternalHttpClient = httpClient;
        }

        /// <summary>
        /// Reads the server version and license through a DI-resolved API object. It returns null
        /// when the version cannot be read or parsed, throws SecretServerVersionException when the
        /// version is below the minimum, and throws SecretServerLicenseException when the server
        /// reports it is not licensed.
        /// </summary>
        private async Task<Version> GetSecretServerVersion(HttpClient httpClient)
        {
            using (var scope = _rootLifetimeScope.BeginLifetimeScope())
            {
                var api = scope.Resolve<ISecretServerRestApi>(); //everything should always get constructed via DI framework
                api.HttpClient = httpClient;

                Version result = null;
                try
                {
                    var version = await api.GetVersion().ConfigureAwait(false);
                    // A missing version string makes the Version constructor throw, which the
                    // catch below turns into a null result.
                    result = new Version(version.model?.version);
                }
                catch (Exception e)
                {
                    _log.Error("Exception getting SecretServerVersion: {e}", e);
                }

                //Supress not supported version check if result is null.
                if (result != null && result < SecretServerVersion.MinimumRequiredVersion)
                    throw new SecretServerVersionException(SecretServerVersion.MinimumRequiredVersion.ToString());

                // The license check runs even when the version is unknown, and it is not inside
                // the try, so its exceptions reach the caller.
                var licenseResponse = await api.GetLicense().ConfigureAwait(false);
                if (!licenseResponse.IsLicensed)
                {
                    throw new SecretServerLicenseException(licenseResponse.LicenseEndDate);
                }
                return result;
            }
        }

        /// <summary>
        /// A null version compares as lower than any Version, so a server whose version could not
        /// be read gets IsSecretStateMethodAllowed false and launcher method version 1.
        /// </summary>
        private void SetApiMethodsExistsVersionValues(SecretServerConnection connectionDetails, Version version)
        {
            connectionDetails.IsSecretStateMethodAllowed = version >= SecretServerVersion.MinimumVersionSupportsSecretStateMethod;
            connectionDetails.GetSecretLaunchersMethodVersion = version >= SecretServerVersion.MinimumVersionSupportsGetSecretLaunchersV2 ? 2 : 1;
        }

        private async Task<CurrentUserModel> GetCurrentUser(HttpClient httpClient)
        {
            // Each API call resolves its own ISecretServerRestApi in a short-lived scope and
            // assigns it the connection's client, so no API object outlives a single call.
            using var scope = _rootLifetimeScope.BeginLifetimeScope();
            var api = scope.Resolve<ISecretServerRestApi>();
            api.HttpClient = httpClient;
            return await api.GetCurrentUser().ConfigureAwait(false);
        }

        private async Task<TokenResponse> TokenUsingUsernameAndPassword(HttpClient httpClient, SecretServerRepository repository)
        {
            using var scope = _rootLifetimeScope.BeginLifetimeScope();
            var api = scope.Resolve<ISecretServerRestApi>();
            api.HttpClient = httpClient;
            // A non-empty Domain is prefixed with a backslash separator, so domain CORP and user
            // alice are sent as CORP\alice.
            var userName = string.IsNullOrEmpty(repository.Domain)
                ? repository.UserName
                : repository.Domain + @"\" + repository.UserName;
            return await api.RequestToken(userName, repository.Password).ConfigureAwait(false);
        }

        private async Task<TokenResponse> TokenUsingRefreshToken(HttpClient httpClient, string refreshToken)
        {
            using var scope = _rootLifetimeScope.BeginLifetimeScope();
            var api = scope.Resolve<ISecretServerRestApi>();
            api.HttpClient = httpClient;
            return await api.RefreshToken(refreshToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the server's settings and maps them; any failure returns defaults that allow local
        /// connections and allow saving credentials.
        /// </summary>
        private async Task<ConnectionManagerSettings> GetConnectionManagerSettings(HttpClient httpClient)
        {
            using var scope = _rootLifetimeScope.BeginLifetimeScope();
            var api = scope.Resolve<ISecretServerRestApi>();
            api.HttpClient = httpClient;

            try
            {
                var response = await api.GetConnectionManagerSettings();
                return _mapper.Map<ConnectionManagerSettings>(response);
            }
            catch (Exception e)
            {
                return new ConnectionManagerSettings { AllowLocalConnections = true, AllowSavingSecretServerCredentials = true };
            }
        }
    }
}
