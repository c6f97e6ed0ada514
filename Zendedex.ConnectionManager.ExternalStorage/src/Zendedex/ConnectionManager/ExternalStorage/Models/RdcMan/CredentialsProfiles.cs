using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    /// <summary>
    /// Maps the credentialsProfiles element of a file; each credentialsProfile child has the same
    /// shape as logonCredentials (profile name, user name, password, domain).
    /// </summary>
    [XmlRoot(ElementName = "credentialsProfiles")]
    public class CredentialsProfiles
    {
        [XmlElement(ElementName = "credentialsProfile")]
        public List<LogonCredentials> CredentialsProfile { get; set; }
    }
}
