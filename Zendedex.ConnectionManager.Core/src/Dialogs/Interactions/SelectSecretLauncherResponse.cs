using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Response that holds the result of what launcher the user has selected for a particular secret
    /// </summary>
    public class SelectSecretLauncherResponse : DialogResultResponse
    {
        public SelectSecretLauncherResponse()
        {

        }
        public Common.Models.SecretLauncher Launcher { get; set; }
        /// <summary>
        /// When true the chosen launcher can be reused for the remaining secrets of a bulk open,
        /// without asking again.
        /// </summary>
        public bool UseLauncherForOtherSecrets { get; set; }
    }
}
