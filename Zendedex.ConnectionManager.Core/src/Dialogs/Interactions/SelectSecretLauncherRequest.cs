using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Request used to send a list of secret launchers to the view for the user to select from
    /// </summary>
    public class SelectSecretLauncherRequest
    {
        public SelectSecretLauncherRequest()
        { 
        }
        public List<SecretLauncher> Launchers { get; set; }
        /// <summary>
        /// The setter is internal, so only code in this assembly can set the name shown with the
        /// launcher list.
        /// </summary>
        public string SecretName { get; internal set; }
        /// <summary>
        /// Marks that several secrets are being opened together, so one choice may cover them all.
        /// </summary>
        public bool IsBulkOpen { get; set; }
    }
}
