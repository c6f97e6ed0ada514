using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Common.Models
{
    using Constants;

    /// <summary>
    /// A secret kept on a remote secrets server; it is opened through one of its launchers.
    /// </summary>
    public class SecretServerSecret : Secret
    {
        public SecretServerSecret() : base(SecretType.SecretServer)
        {
        }

        public List<SecretLauncher> Launchers { get; set; }

        public SecretLauncher SelectedLauncher { get; set; }

        public string ComputerName { get; set; }

        public string TempleteName { get; set; }

        public string TemplateType { get; set; }

        public string Password { get; set; }

        public SecretServerRepository Repository { get; set; }
    }
}
