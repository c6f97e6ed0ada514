/*
 * Maps a redirectDrivesList element. XmlElement on the list makes each child item element one
 * entry, with no extra wrapper element.
 */
using System.Collections.Generic;

namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "redirectDrivesList")]
    public class RedirectDrivesList
    {
     
        [System.Xml.Serialization.XmlElementAttribute("item")]
        public List<string> Item { get; set; }
    }
}
