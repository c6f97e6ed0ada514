/*
 * Credentials of type SecretServer that point to a secret on a server through a repository id, a
 * secret id, a name, a template name and a server URL.
 */
namespace Zendedex.ConnectionManager.Common.Models.Security
{
    public class SecretServerCredentials : Credentials
    {
        public SecretServerCredentials() : base(CredentialsType.SecretServer)
        {
        }

        /// <summary>
        /// Secret Server repository Id
        /// </summary>
        public string SecretRepositoryId { get; set; }

        /// <summary>
        /// Secret Server secret Id
        /// </summary>
        public string SecretId { get; set; }

        public string SecretName { get; set; }

        public string SecretTemplateName { get; set; }

        public string SecretServerUrl { get; set; }

        /// <summary>
        /// This is a separate property from SecretTemplateName, so writing either one leaves the
        /// other as it was.
        /// </summary>
        public string SecretTempleteName { get; set; }
    }
}
