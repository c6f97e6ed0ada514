/*
 * Maps an encryptionSettings XML element for XmlSerializer, keeping each child element and the
 * inherit attribute as raw strings.
 */
namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "encryptionSettings")]
    public class EncryptionSettings
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "encryptionMethod")]
        public string EncryptionMethod { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "credentialName")]
        public string CredentialName { get; set; }

        /// <summary>
        /// CredentialData holds the element's text exactly as read; nothing here decodes or checks
        /// it, and an absent element leaves it null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "credentialData")]
        public string CredentialData { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "inherit")]
        public string Inherit { get; set; }
    }
}
