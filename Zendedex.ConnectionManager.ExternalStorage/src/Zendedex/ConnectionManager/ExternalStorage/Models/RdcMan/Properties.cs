using System.Xml.Serialization;

namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    /// <summary>
    /// Maps the properties element of a file, group or server; other child elements of the block
    /// are not modelled and are skipped when read.
    /// </summary>
    [XmlRoot(ElementName = "properties")]
    public class Properties
    {
        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "displayName")]
        public string DisplayName { get; set; }
    }
}
