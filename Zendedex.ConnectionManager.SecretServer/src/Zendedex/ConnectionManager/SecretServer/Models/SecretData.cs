/*
 * Bundles what a secret lookup returns: an access error value, field properties, launchers, an
 * error message and the IsCheckedOutByMe flag.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Constants;

namespace Zendedex.ConnectionManager.SecretServer.Models
{
    public class SecretData
    {
        public AccessSecretError AccessSecretError { get; set; }
        public List<SecretProperty> Properties { get; set; }
        public List<SecretLauncher> Launchers { get; set; }
        /// <summary>
        /// The setter is internal, so only code in this assembly can set it.
        /// </summary>
        public string ErrorMessage { get; internal set; }
        public bool IsCheckedOutByMe { get; set; }
    }
}
