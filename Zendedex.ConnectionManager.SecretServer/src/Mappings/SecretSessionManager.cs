/*
 * Opens, tracks and closes remote sessions for secrets launched through a secret server. Each open
 * begins a child Autofac lifetime scope and resolves the session, the REST connection, the SOAP
 * client and the screenshot adapter from it. A secret is first launched over REST, or a protocol
 * handler secret is mapped directly. RegisterSession then fetches encrypted launcher arguments and
 * a symmetric key over SOAP, decrypts the hex payload with AES and parses it as JSON; its
 * sessionkey becomes the id under which the session is stored. Status polls publish messenger
 * messages only when the status changes, and CloseSession removes the session, ends it on the
 * server and disposes its scope.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using AutoMapper;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Messages;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Models.SoapService;

namespace Mappings
{
    /// <summary>
    /// Keeps per-session state in two concurrent dictionaries keyed by the server session id, so
    /// sessions can be opened, polled and closed from different tasks.
    /// </summary>
    internal class SecretSessionManager : ISecretSessionManager
    {
        /// <summary>
        /// Parent container: every opened session gets its own child scope, which CloseSession
        /// disposes, or OpenSession disposes when the open fails.
        /// </summary>
        private readonly ILifetimeScope lifetimeScope;
        private readonly IMapper mapper;
        private readonly IMvxJsonConverter jsonConverter;
        private readonly IMvxMessenger messenger;

        /// <summary>
        /// Minutes the user has to answer the inactivity question before the session is closed.
        /// </summary>
        private const int InactivityAnswerMinutes = 1;

        /// <summary>
        /// The last status the server gave for each running session, so a change is announced once.
        /// </summary>
        private readonly ConcurrentDictionary<string, SessionStatusResultV2> statuses
            = new ConcurrentDictionary<string, SessionStatusResultV2>();
        
        /// <summary>
        /// Holds sessions that finished registration and started screenshot capture. An id is added
        /// only at the end of a successful open and removed only by CloseSession.
        /// </summary>
        private readonly ConcurrentDictionary<string, ILaunchedSecretSession> sessions 
        
            = new ConcurrentDictionary<string, ILaunchedSecretSession>();
        
        public SecretSessionManager( ILifetimeScope lifetimeScope,  IMapper mapper,  IMvxJsonConverter  jsonConverter, IMvxMessenger messenger )
        {
            this.messenger = messenger;
            this.lifetimeScope = lifetimeScope;
            this.mapper = mapper;
            this.jsonConverter =  jsonConverter ;
        }

        /// <summary>
        /// One 2048-bit key pair is shared by all instances; RegisterSession sends only its public
        /// part (ExportCspBlob(false)) when asking for the symmetric key.
        /// </summary>
        public static readonly RSACryptoServiceProvider RsaProvider = new RSACryptoServiceProvider(2048);
        /// <summary>
        /// Requires a session that is already stored; an id that was never opened or is already
        /// closed throws InvalidOperationException before any screenshot is saved.
        /// </summary>
        public async Task UpdateSessionClientConnected( ISecretSession session,  IScreenshotProvider screenshotProvider )
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (!sessions.TryGetValue(session.SecretServerSessionId, out var launchedSession))
            {
                throw new InvalidOperationException(
                    "No session data stored for session " + session.SecretServerSessionId +
                    " when attempting to update client connection status");
            }

            // The adapter is resolved from the session's own scope, not from the parent container.
            var screenshotAdapter = launchedSession.Scope.Resolve<ISecretScreenshotAdapter>();
            await  screenshotAdapter.SaveScreenshot( screenshotProvider );
            await PublishSessionStatus(launchedSession).ConfigureAwait(false);
        }

        /// <summary>
        /// Asks the server how the running session stands and announces what changed: the end of
        /// the session (the server terminated it), or a warning. A warning without a text for a
        /// launch with an inactivity timeout is the server's notice that the session is idle.
        /// </summary>
        private async Task PublishSessionStatus(ILaunchedSecretSession session)
        {
            var soapClient = session.Scope.Resolve<ISecretSoapClient>();
            var status = await soapClient.GetSessionStatus(session.SecretServerSessionId).ConfigureAwait(false);
            // On the first poll previous is null, so `previous?.IsTerminate != true` holds and a
            // first terminate or warning is announced. Storing the new status before deciding
            // makes the next poll compare against this one: polls of warning, warning, terminate
            // publish one warning and then one end message.
            statuses.TryGetValue(session.SecretServerSessionId, out var previous);
            statuses[session.SecretServerSessionId] = status;

            // Missing launcher arguments or a zero timeout give 0, which rules out the inactivity
            // branch below.
            var inactivityMinutes = session.LauncherArguments?.InactivityTimeoutMinutes ?? 0;
            // The branches are exclusive and checked in this order, so a status that is both
            // terminating and warning only ends the session.
            if (status.IsTerminate && previous?.IsTerminate != true)
            {
                messenger.Publish(new EndSecretServerSessionMessage(this, session, status.ErrorMessage));
            }
            else if (status.IsWarning && previous?.IsWarning != true && string.IsNullOrEmpty(status.ErrorMessage) && inactivityMinutes > 0)
            {
                // For example, a launch with a 15-minute timeout publishes 15 together with
                // InactivityAnswerMinutes, which is 1.
                messenger.Publish(new InactivitySecretServerSessionMessage(this, session, inactivityMinutes, InactivityAnswerMinutes));
            }
            else if (status.IsWarning && previous?.IsWarning != true)
            {
                // Covers the remaining new warnings: those with a text, or those for a launch
                // without an inactivity timeout.
                messenger.Publish(new WarningSecretServerSessionMessage(this, session, status.ErrorMessage));
            }
        }

        /// <summary>
        /// An id that is not stored returns without any server call, so closing the same session
        /// twice does no further work.
        /// </summary>
        public async Task CloseSession(ISecretSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // TryRemove is atomic, so when two calls race only one receives the session and runs
            // the shutdown below.
            if (sessions.TryRemove(session.SecretServerSessionId,
                out var remoteMgmtSession))
            {
                var screenshotAdapter = remoteMgmtSession.Scope.Resolve<ISecretScreenshotAdapter>();
                await screenshotAdapter.StopCapture().ConfigureAwait(false);

                var soapClient = remoteMgmtSession.Scope.Resolve<ISecretSoapClient>();
                // Dropping the stored status means a later session with the same id starts with no
                // previous status, and its first warning or end is announced again.
                statuses.TryRemove(session.SecretServerSessionId, out _);
                try
                {
                    // The server ends its session (EndSession) before the client lets go of it.
                    await soapClient.CloseSession(session.SecretServerSessionId).ConfigureAwait(false);
                }
                finally
                {
                    // Runs even when the server call throws; that exception still propagates after
                    // the scope is disposed.
                    soapClient.Disconnect();

                    remoteMgmtSession.Scope.Dispose();
                }
            }
        }

        /// <summary>
        /// On success the scope belongs to the returned session; on any failure it is disposed here
        /// and the exception rethrown, so nothing resolved for a failed launch stays alive.
        /// </summary>
        public async Task<ISecretSession> OpenSession( SecretServerRepository repository,  SecretServerSecret secret,
             SecretLauncher launcher,  string promptFieldValue )
        {
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }

            if (launcher == null)
            {
                throw new ArgumentNullException(nameof(launcher));
            }

            // A locked repository is rejected before any scope is created or any network call is
            // made.
            if (repository.IsLocked)
            {
                throw new InvalidOperationException();
            }

            // A value is required only when the launcher asks for a prompt field; both null and an
            // empty string are rejected.
            if (launcher.IsPromptField && string.IsNullOrEmpty(promptFieldValue))
            {
                throw new ArgumentException(CmConstants.ExceptionMessages.PromptFieldValueRequired, nameof(promptFieldValue));
            }

             ILifetimeScope scope = null;

            try
            {
                scope = lifetimeScope.BeginLifetimeScope();

                 var  session = await CreateSecretSession(
                    scope, repository, secret, launcher,
                    promptFieldValue)
                    .ConfigureAwait(false);
                return session;
            }
            catch (Exception)
            {
                if (scope != null)
                {
                    scope.Dispose();
                }

                throw;
            }
        }

        /// <summary>
        /// Uses the same scope handling for protocol handler secrets, which carry their own launch
        /// data and need no REST launch call.
        /// </summary>
        public async Task<ISecretSession> OpenSession( ProtocolHandlerSecret secret)
        {
             ILifetimeScope scope = null;
            try
            {
                scope = lifetimeScope.BeginLifetimeScope();

                 var  session = await CreateProtocolSession( scope, secret)
                    .ConfigureAwait(false);
                return session;
            }
            catch (Exception)
            {
                if (scope != null)
                {
                    scope.Dispose();
                }

                throw;
            }
        }

        private async Task<ISecretSession> CreateProtocolSession(ILifetimeScope scope,
             ProtocolHandlerSecret secret)
        {
            var session = scope.Resolve<ILaunchedSecretSession>();
            session.Scope = scope;
            session.SecretServerSecret = secret;
            session.BypassHttpsErrors = secret.BypassHttpsErrors;
            session.LaunchedSecretData = mapper.Map<LaunchedSecretDataModel>(secret);
            // The launcher is built from the mapped launch data, for example named "Protocol
            // Handler (Rdp)" for an Rdp launch.
            session.Launcher = new SecretLauncher
            {
                Type = session.LaunchedSecretData.LauncherType,
                Name = $"Protocol Handler ({session.LaunchedSecretData.LauncherType})"
            };
            await RegisterSession(session).ConfigureAwait(false);
            // Reads session.Secret, which RegisterSession fills, so it must come after
            // registration.
            session.ComputerName = GetComputerName(
                session.Secret);
            var screenshotAdapter = scope.Resolve<ISecretScreenshotAdapter>();
            
            await screenshotAdapter.StartCapture();
            
            // The session is stored only after registration and capture start; any earlier
            // exception leaves it out of the dictionary while OpenSession disposes the scope.
            sessions[session.SecretServerSessionId] = session;
            return session;
        }
        /// <summary>
        /// Only RDP and SSH secrets yield a computer name; every other type, listed or not, gives
        /// null.
        /// </summary>
        private string GetComputerName( Secret secret)
        {
            string computerName = null;
            switch( secret.Type )
            {
                case SecretType.Rdp:
                    {
                        var rdpSecret = secret as RdpSecret;
                        computerName = rdpSecret.ComputerName;
                        break;
                    }
                case SecretType.Ssh:
                    {
                        var sshSecret = secret as SshSecret;
                        computerName = sshSecret.ComputerName;
                        break;
                    }
                case SecretType.Web:
                case SecretType.SqlServer:
                case SecretType.ExternalApplication:
                    break;
            }

            return computerName;
        }
        private async Task<ISecretSession> CreateSecretSession(ILifetimeScope scope,
                 SecretServerRepository repository,  SecretServerSecret secret,  SecretLauncher launcher,
                string promptFieldValue )
        {
            var session = scope.Resolve<ILaunchedSecretSession>();
            session.Scope = scope;
            session.SecretServerSecret = secret;
            session.Launcher = launcher;
            session.PromptFieldValue = promptFieldValue;

            var connection =
                scope.Resolve<IRetryingSecretServerConnection>();
            // The repository must be configured before its Connection settings are read on the
            // next line.
            await connection.ConfigureRepository(repository)
                .ConfigureAwait(false);

            session.BypassHttpsErrors = connection.Connection.BypassHttpsErrors;

            // int.Parse throws FormatException for a non-numeric secret or launcher id, before any
            // REST request is made.
            var launchSecretArgs = new LaunchSecretArgs
            {
                SecretId = int.Parse(secret.Id),
                LauncherId = int.Parse(launcher.Id),
                PromptFieldValue = promptFieldValue
            };

            // The launch goes through ExecuteWithRetry; a null record after that is turned into a
            // server error exception.
            var launchedSecretRecord = await connection.ExecuteWithRetry(
                    () => connection.RestClient.LaunchSecret(launchSecretArgs), null)
                .ConfigureAwait(false);

            if (launchedSecretRecord == null)
            {
                throw new RequestInternalServerErrorException(CmConstants.ExceptionMessages
                    .LaunchSecretResultEmpty);
            }

            session.LaunchedSecretData =
                mapper.Map<LaunchedSecretDataModel>(launchedSecretRecord);
            // The secret's own computer name wins; with a null ComputerName and a prompt value of
            // "host01" the session uses "host01".
            session.ComputerName = secret.ComputerName ?? promptFieldValue;

            // The server's launcher type must match the selected one. A mismatch is accepted only
            // for an external application launcher, whose type then overrides the server's, so
            // decryption and mapping later use the ExternalApplication branches.
            if (session.LaunchedSecretData.LauncherType != launcher.Type)
            {
                if (launcher.Type == SecretType.ExternalApplication)
                {
                    session.LaunchedSecretData.LauncherType = SecretType.ExternalApplication;
                }
                else
                {
                    throw new RequestInternalServerErrorException(
                        $"The launcher type {session.LaunchedSecretData.LauncherType} for CM verison {Constants.CurrentVersion} does not match the selected launcher type {launcher.Type}.");
                }
            }

            await RegisterSession(session).ConfigureAwait(false);

            var screenshotAdapter = scope.Resolve<ISecretScreenshotAdapter>();
            
            await screenshotAdapter.StartCapture();
            
            sessions[session.SecretServerSessionId] = session;
            return session;
        }

        /// <summary>
        /// Order matters: the URL and certificate setting come before any SOAP call, the keys must
        /// be on the session before the arguments are decrypted, and MapSecret must run before
        /// ApplyRecordingSettings, which reads Secret.Type. The closing status call's result is
        /// discarded and does not fill the status dictionary.
        /// </summary>
        private async Task RegisterSession( ILaunchedSecretSession session)
        {
            var launchedSecretData = session.LaunchedSecretData;
            var soapClient = session.Scope.Resolve<ISecretSoapClient>();
            soapClient.Url = launchedSecretData.SoapServiceUrl;
            soapClient.IgnoreCertificateErrors = session.BypassHttpsErrors;
            var publicKey = RsaProvider.ExportCspBlob( false );

            var encryptedArguments = await soapClient.RequestSessionKey(
                launchedSecretData.SoapServiceGuid, launchedSecretData.SecretServerApiVersion).ConfigureAwait(false);

            var symmetricKeyResult = await soapClient.GetSymmetricKey(
                launchedSecretData.SoapServiceGuid, publicKey).ConfigureAwait(false);

            session.EncryptionKeys = mapper.Map<CryptoKeys>(symmetricKeyResult);
            session.LauncherArguments = GetLauncherArguments(session, encryptedArguments);
            session.SecretServerSessionId = session.LauncherArguments.sessionkey;
            MapSecret(session);
            ApplyRecordingSettings(session);

            await soapClient.GetSessionStatus(session.SecretServerSessionId).ConfigureAwait(false);
        }

        private void ApplyRecordingSettings( ILaunchedSecretSession session)
        {
            // Recording is required when the arguments say record, and the indicator shows for a
            // recording unless the arguments hide it.
            session.SessionRecordingRequired = session.LauncherArguments.record;
            session.ShowRecordingIndicator = session.SessionRecordingRequired && !session.LauncherArguments.hideRecordingIndicator;

            switch( session.Secret.Type )
            {
                case SecretType.Ssh:
                    // With PuTTY arguments the indicator also shows when video recording is
                    // enabled and not hidden, or when nothing is recorded and nothing hidden:
                    // record false, EnableSSHVideoRecording false and hideRecordingIndicator false
                    // give true.
                    var puttyArguments = session.LauncherArguments as PuttyLauncherArguments;
                    if( puttyArguments != null )
                    {
                        session.ShowRecordingIndicator =
                            ( session.ShowRecordingIndicator || ( puttyArguments.EnableSSHVideoRecording && !puttyArguments.hideRecordingIndicator ) || ( !puttyArguments.record && !puttyArguments.hideRecordingIndicator && !puttyArguments.EnableSSHVideoRecording ) );
                    }

                    break;
                case SecretType.Rdp:
                case SecretType.ExternalApplication:
                    break;
                // Types other than Ssh, Rdp and ExternalApplication throw NotSupportedException,
                // which makes the whole open fail.
                default:
                     throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Turns the decrypted launcher arguments into a typed secret chosen by the launcher type;
        /// unknown types throw NotSupportedException.
        /// </summary>
        private void MapSecret( ILaunchedSecretSession session)
        {
            Secret secret = null;
            switch( session.LaunchedSecretData.LauncherType )
            {
                case SecretType.Rdp:
                    secret = mapper.Map<RdpSecret>(session.LauncherArguments);
                    break;
                case SecretType.Ssh:
                    secret = mapper.Map<SshSecret>(session.LauncherArguments);
                    break;
                case SecretType.ExternalApplication:
                    secret = mapper.Map<ExternalApplicationSecret>(session.LauncherArguments);
                    break;
                default:
                    throw new NotSupportedException();
            }
            session.Secret = secret;
        }

        private LauncherArguments GetLauncherArguments( ILaunchedSecretSession session, string encryptedArguments)
        {
            return DeserializeLauncherArguments( session, encryptedArguments);
        }

        /// <summary>
        /// Decrypts to a string first, then parses the JSON into the argument class of the launcher
        /// type.
        /// </summary>
        private LauncherArguments DeserializeLauncherArguments( ILaunchedSecretSession session, string encryptedArguments)
        {
            LauncherArguments launcherArguments = null;
            var decryptedArguments = this.DecryptValue<string>(encryptedArguments, session.EncryptionKeys);

            switch(session.LaunchedSecretData.LauncherType )
            {
                case SecretType.Rdp:
                    launcherArguments = jsonConverter.DeserializeObject<MstscLauncherArguments>(decryptedArguments);
                    break;
                case SecretType.Ssh:
                    launcherArguments = jsonConverter.DeserializeObject<PuttyLauncherArguments>(decryptedArguments);
                    break;
                case SecretType.ExternalApplication:
                    launcherArguments = jsonConverter.DeserializeObject<CustomLauncherArguments>(decryptedArguments);
                    break;
                default:
                    throw new NotSupportedException();
            }

            return launcherArguments;
        }

        /// <summary>
        /// Decrypts with the session's AES key and IV using the provider's default CBC mode and
        /// PKCS7 padding, reads the bytes as UTF-16 (Encoding.Unicode) and converts the text with
        /// Convert.ChangeType, so for a string the text comes back unchanged. A wrong key or
        /// cut-off data can make TransformFinalBlock throw CryptographicException.
        /// </summary>
        public T DecryptValue<T>( string encryptedHex, CryptoKeys  keys)
            where T : IConvertible
        {
            using( var aes = new AesCryptoServiceProvider() )
            {
                var decryptor = aes.CreateDecryptor( keys.Key, keys.Iv );
                try
                {
                    var bytes = HexToBytes(encryptedHex);
                    var decryptedBytes = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                    var decryptedText = Encoding.Unicode.GetString(decryptedBytes);
                    return (T)Convert.ChangeType(decryptedText, typeof(T));
                }
                finally
                {
                    decryptor?.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads two hex digits per byte, upper or lower case: "0aFF" gives {0x0A, 0xFF}, an empty
        /// string gives an empty array, an odd length throws ArgumentException and a non-hex pair
        /// makes byte.Parse throw FormatException.
        /// </summary>
        public static byte[] HexToBytes( string hex )
        {
            if( hex.Length % 2 != 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unexpected hex string {0}", hex));
            }

            var bytes = new byte[hex.Length / 2];
            for( var index = 0; index < bytes.Length; index++ )
            {
                var byteText = hex.Substring( index * 2, 2);
                bytes[index] = byte.Parse(byteText, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return bytes;
        }
    }
}
