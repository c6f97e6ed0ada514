/*
 * XmlSerializer model of a group element that holds properties, logon credentials, remote desktop
 * and local resource settings, servers and child groups. It is shaped like File but lacks
 * credential profiles, connection settings and encryption settings.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    [XmlRoot(ElementName = "group")]
    public class Group
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Properties _properties;

        [XmlElement(ElementName = "properties")]
        public Properties Properties
        {
            get => _properties;
            set => _properties = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LogonCredentials _logonCredentials;

        [XmlElement(ElementName = "logonCredentials")]
        public LogonCredentials LogonCredentials
        {
            get => _logonCredentials;
            set => _logonCredentials = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Server> _servers;

        [XmlElement(ElementName = "server")]
        public List<Server> Servers
        {
            get => _servers;
            set => _servers = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Group> _groups;

        /// <summary>
        /// A list of Group inside Group makes the tree recursive; nothing here limits its depth.
        /// </summary>
        [XmlElement(ElementName = "group")]
        public List<Group> Groups
        {
            get => _groups;
            set => _groups = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RemoteDesktop _remoteDesktop;

        [XmlElement(ElementName = "remoteDesktop")]
        public RemoteDesktop RemoteDesktop
        {
            get => _remoteDesktop;
            set => _remoteDesktop = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LocalResources _localResources;

        [XmlElement(ElementName = "localResources")]
        public LocalResources LocalResources
        {
            get => _localResources;
            set => _localResources = value;
        }
    }
}
