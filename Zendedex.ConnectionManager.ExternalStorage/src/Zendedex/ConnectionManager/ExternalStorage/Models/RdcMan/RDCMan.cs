/*
 * XmlSerializer model of the RDCMan root element, which wraps one file element, the favorites, the
 * connected and recentlyUsed entries, and two version attributes.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "RDCMan")]
    public class RDCMan
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private File _file;

        [XmlElement(ElementName = "file")]
        public File File
        {
            get => _file;
            set => _file = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _connected;

        /// <summary>
        /// Held as a plain string, as is recentlyUsed, with no structure mapped beneath it.
        /// </summary>
        [XmlElement(ElementName = "connected")]
        public string Connected
        {
            get => _connected;
            set => _connected = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Favorites _favorites;

        [XmlElement(ElementName = "favorites")]
        public Favorites Favorites
        {
            get => _favorites;
            set => _favorites = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _recentlyUsed;

        [XmlElement(ElementName = "recentlyUsed")]
        public string RecentlyUsed
        {
            get => _recentlyUsed;
            set => _recentlyUsed = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _programVersion;

        /// <summary>
        /// Both version attributes are read as strings, and this class does not check them.
        /// </summary>
        [XmlAttribute(AttributeName = "programVersion")]
        public string ProgramVersion
        {
            get => _programVersion;
            set => _programVersion = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _schemaVersion;

        [XmlAttribute(AttributeName = "schemaVersion")]
        public string SchemaVersion
        {
            get => _schemaVersion;
            set => _schemaVersion = value;
        }
    }
}
