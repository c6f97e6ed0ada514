/*
 * Maps a profileName XML element: its scope attribute to Scope and its inner text to Text.
 */
using System.Xml.Serialization;

namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "profileName")]
    public class ProfileName
    {
        [XmlAttribute(AttributeName = "scope")]
        public string Scope { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
