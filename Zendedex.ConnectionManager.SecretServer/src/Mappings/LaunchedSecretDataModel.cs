using System;
using Zendedex.ConnectionManager.Common.Constants;

namespace Mappings
{
    /// <summary>
    /// What a launch gave for one session: the launcher type and where and how to reach the
    /// server's session service.
    /// </summary>
    internal class LaunchedSecretDataModel
    {
        public SecretType LauncherType { get; set; }

        public Guid SoapServiceGuid { get; set; }

        public string SoapServiceUrl { get; set; }

        public int SecretServerApiVersion { get; set; }

        public string SecretServerSessionGuid { get; set; }
    }
}
