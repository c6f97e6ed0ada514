/*
 * Maps a gatewaySettings XML element for XmlSerializer. Eight child elements become string
 * properties, profileName becomes a nested ProfileName object, and inherit is read from an
 * attribute of gatewaySettings itself rather than from a child element.
 */
namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "gatewaySettings")]
    public class GatewaySettings
    {

        /// <summary>
        /// Flags such as enabled are strings, so text like "True" is kept verbatim and callers must
        /// parse it themselves.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "enabled")]
        public string Enabled { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "hostName")]
        public string HostName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "logonMethod")]
        public string LogonMethod { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "localBypass")]
        public string LocalBypass { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "credSharing")]
        public string CredSharing { get; set; }

        /// <summary>
        /// This is the only member typed as an object, so its element is deserialized into
        /// ProfileName rather than kept as text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "profileName")]
        public ProfileName ProfileName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "userName")]
        public string UserName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "password")]
        public string Password { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "domain")]
        public string Domain { get; set; }

        /// <summary>
        /// This attribute sits on gatewaySettings, not on a child element, and stays null when the
        /// attribute is absent.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "inherit")]
        public string Inherit { get; set; }
    }
}
