using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.SecretServer
{
    /// <summary>
    /// A session opened on a secret of a secrets server: the server's session id, the secret it opened
    /// and the launcher it used.
    /// </summary>
    public interface ISecretSession
    {
        string SessionId { get; set; }

        string SecretServerSessionId { get; set; }

        Secret Secret { get; set; }

        SecretServerSecret SecretServerSecret { get; set; }

        SecretLauncher Launcher { get; set; }

        string ComputerName { get; set; }

        string PromptFieldValue { get; set; }

        bool ShowRecordingIndicator { get; set; }

        bool SessionRecordingRequired { get; set; }
    }
}
