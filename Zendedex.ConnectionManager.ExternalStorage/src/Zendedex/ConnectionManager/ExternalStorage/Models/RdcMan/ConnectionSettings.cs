/*
 * XmlSerializer model of a connectionSettings element, holding the console, start program, working
 * directory, port and load-balance values as plain strings plus an inherit attribute; an element
 * that is absent leaves its property null.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "connectionSettings")]
    public class ConnectionSettings
    {
        /// <summary>
        /// Every backing field in these models is hidden from the debugger, so only the properties
        /// show.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _connectToConsole;

        [XmlElement(ElementName = "connectToConsole")]
        public string ConnectToConsole
        {
            get => _connectToConsole;
            set => _connectToConsole = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _startProgram;

        [XmlElement(ElementName = "startProgram")]
        public string StartProgram
        {
            get => _startProgram;
            set => _startProgram = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _workingDir;

        [XmlElement(ElementName = "workingDir")]
        public string WorkingDir
        {
            get => _workingDir;
            set => _workingDir = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _port;

        /// <summary>
        /// Port stays text, so a non-numeric value deserializes without error and any parsing is
        /// left to the code that reads it.
        /// </summary>
        [XmlElement(ElementName = "port")]
        public string Port
        {
            get => _port;
            set => _port = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _loadBalanceInfo;

        [XmlElement(ElementName = "loadBalanceInfo")]
        public string LoadBalanceInfo
        {
            get => _loadBalanceInfo;
            set => _loadBalanceInfo = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _inherit;

        /// <summary>
        /// Read from an attribute on connectionSettings rather than a child element, unlike every
        /// other member here.
        /// </summary>
        [XmlAttribute(AttributeName = "inherit")]
        public string Inherit
        {
            get => _inherit;
            set => _inherit = value;
        }
    }
}
