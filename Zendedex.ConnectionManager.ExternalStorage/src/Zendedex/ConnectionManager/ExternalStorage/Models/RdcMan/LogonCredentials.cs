/*
 * Maps a logonCredentials XML element for XmlSerializer into a nested ProfileName, three string
 * elements and an inherit attribute.
 */
namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "logonCredentials")]
    public class LogonCredentials
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "profileName")]
        public ProfileName ProfileName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "userName")]
        public string UserName { get; set; }
    
        /// <summary>
        /// The password text is kept exactly as read; no transformation happens in this class.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "password")]
        public string Password { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "domain")]
        public string Domain { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "inherit")]
        public string Inherit { get; set; }
    }
}
