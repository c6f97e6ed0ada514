using Zendedex.ConnectionManager.Common.Models.Security;

namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// Credentials of an exported folder or secret, one record for every kind; Type tells the kind.
    /// Files of schema versions 2 to 5 carry the template name only as SecretTempleteName.
    /// </summary>
    public class ExportCredentials
    {
        public CredentialsType Type { get; set; }

        // Embedded credentials
        public string UserName { get; set; }
        public string Password { get; set; }

        // Credentials taken from a secrets-server secret
        public string SecretRepositoryId { get; set; }
        public string SecretId { get; set; }
        public string SecretName { get; set; }
        public string SecretTemplateName { get; set; }
        public string SecretTempleteName { get; set; }
        public string SecretServerUrl { get; set; }
    }
}
