/*
 * Maps a remoteDesktop element's display settings for XmlSerializer as plain strings, plus an
 * inherit attribute.
 */
namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "remoteDesktop")]
    public class RemoteDesktop
    {

        /// <summary>
        /// Size is kept as one string, so any width and height inside it are not split or parsed
        /// here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "size")]
        public string Size { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "sameSizeAsClientArea")]
        public string SameSizeAsClientArea { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "fullScreen")]
        public string FullScreen { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "colorDepth")]
        public string ColorDepth { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "inherit")]
        public string Inherit { get; set; }
    }
}
