/*
 * XmlSerializer model of a favorites element, where each repeated server child becomes one string
 * in Server, with no wrapping element.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "favorites")]
    public class Favorites
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<string> _server;

        [XmlElement(ElementName = "server")]
        public List<string> Server
        {
            get => _server;
            set => _server = value;
        }
    }
}
