using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Holds the Secret Server cache row that the user has selected
    /// </summary>
    public class SelectSecretServerSecretResponse : DialogResultResponse
    {
        public SelectSecretServerSecretResponse()
        {

        }
        public SecretViewModel SelectedSecret { get; set; }
        /// <summary>
        /// Carries the vault address beside the row, since the view model alone does not say which
        /// server it came from.
        /// </summary>
        public string SelectedSecretSecretServerUrl { get; set; }
    }
}
