/*
 * Holds the data for one launched secret session in a single mutable object that is exposed
 * through two interfaces, ILaunchedSecretSession and ISecretSession. Each value lives in a private
 * backing field behind a plain get/set property with no validation, conversion or change
 * notification. Nothing is set at construction, so callers can fill the properties in any order,
 * and readers must cope with values that are still unset.
 */
namespace Mappings
{
    /// <summary>
    /// Writes through either interface land in the same fields, so both views of the session share
    /// one state rather than separate copies.
    /// </summary>
    internal class SecretSessionState : ILaunchedSecretSession, Zendedex.ConnectionManager.SecretServer.ISecretSession
    {
        /// <summary>
        /// DebuggerBrowsable Never hides each backing field from debugger variable windows, so each
        /// value appears once, under its property, rather than twice.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string secretServerSessionId;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Zendedex.ConnectionManager.Common.Models.SecretServerSecret secretServerSecret;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Zendedex.ConnectionManager.Common.Models.Secret secret;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private LaunchedSecretDataModel launchedSecretData;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CryptoKeys encryptionKeys;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Zendedex.ConnectionManager.SecretServer.Models.SoapService.LauncherArguments launcherArguments;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Autofac.ILifetimeScope scope;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string sessionId;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string computerName;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool showRecordingIndicator;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Zendedex.ConnectionManager.Common.Models.SecretLauncher launcher;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string promptFieldValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool sessionRecordingRequired;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool bypassHttpsErrors;
        /// <summary>
        /// Leaves every field at its default: reference values stay null and the three flags stay
        /// false until assigned, so ShowRecordingIndicator, for example, reads false on a fresh
        /// instance.
        /// </summary>
        public SecretSessionState() { }
        /// <summary>
        /// SecretServerSessionId and SessionId are separate fields, so setting one never changes
        /// the other.
        /// </summary>
        public string SecretServerSessionId { get => secretServerSessionId; set => secretServerSessionId = value; }
        public Zendedex.ConnectionManager.Common.Models.SecretServerSecret SecretServerSecret { get => secretServerSecret; set => secretServerSecret = value; }
        public Zendedex.ConnectionManager.Common.Models.Secret Secret { get => secret; set => secret = value; }
        public LaunchedSecretDataModel LaunchedSecretData { get => launchedSecretData; set => launchedSecretData = value; }
        public CryptoKeys EncryptionKeys { get => encryptionKeys; set => encryptionKeys = value; }
        public Zendedex.ConnectionManager.SecretServer.Models.SoapService.LauncherArguments LauncherArguments { get => launcherArguments; set => launcherArguments = value; }
        /// <summary>
        /// Only the reference is stored here; this class neither creates nor disposes the lifetime
        /// scope.
        /// </summary>
        public Autofac.ILifetimeScope Scope { get => scope; set => scope = value; }
        public string SessionId { get => sessionId; set => sessionId = value; }
        public string ComputerName { get => computerName; set => computerName = value; }
        public bool ShowRecordingIndicator { get => showRecordingIndicator; set => showRecordingIndicator = value; }
        public Zendedex.ConnectionManager.Common.Models.SecretLauncher Launcher { get => launcher; set => launcher = value; }
        public string PromptFieldValue { get => promptFieldValue; set => promptFieldValue = value; }
        /// <summary>
        /// The flags are independent of each other; setting SessionRecordingRequired to true does
        /// not change ShowRecordingIndicator.
        /// </summary>
        public bool SessionRecordingRequired { get => sessionRecordingRequired; set => sessionRecordingRequired = value; }
        public bool BypassHttpsErrors { get => bypassHttpsErrors; set => bypassHttpsErrors = value; }
    }
}
