/*
 * Maps a localResources XML element for XmlSerializer. Audio, keyboard and redirection settings
 * become string properties, the drive list becomes a nested RedirectDrivesList, and inherit comes
 * from an attribute. Any child element missing from the XML leaves its property null.
 */
namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "localResources")]
    public class LocalResources
    {

        /// <summary>
        /// Every setting here is a string, so numeric or boolean values are not validated when read
        /// and are written back as the same text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "audioRedirection")]
        public string AudioRedirection { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "audioRedirectionQuality")]
        public string AudioRedirectionQuality { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "audioCaptureRedirection")]
        public string AudioCaptureRedirection { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "keyboardHook")]
        public string KeyboardHook { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "redirectClipboard")]
        public string RedirectClipboard { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "redirectDrives")]
        public string RedirectDrives { get; set; }

        /// <summary>
        /// This holds the nested drive list. The string RedirectDrives beside it maps a separate
        /// element, and either can be present without the other.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "redirectDrivesList")]
        public RedirectDrivesList RedirectDrivesList { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "redirectPrinters")]
        public string RedirectPrinters { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "redirectPorts")]
        public string RedirectPorts { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "redirectSmartCards")]
        public string RedirectSmartCards { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "redirectPnpDevices")]
        public string RedirectPnpDevices { get; set; }

        /// <summary>
        /// This is read from an attribute on localResources, not from a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "inherit")]
        public string Inherit { get; set; }
    }
}
