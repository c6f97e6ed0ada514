/*
 * XmlSerializer model of the file element, the top of the tree. It carries file-level properties,
 * credential profiles, logon credentials, connection, remote desktop, local resource and
 * encryption settings. It also holds the servers and groups placed directly under it. Groups nest
 * further groups, so the servers of a document are spread across this object and every Group below
 * it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    /// <summary>
    /// Inside this namespace the name File resolves to this class, so System.IO.File needs its full
    /// name here.
    /// </summary>
    [XmlRoot(ElementName = "file")]
    public class File
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CredentialsProfiles _credentialsProfiles;

        [XmlElement(ElementName = "credentialsProfiles")]
        public CredentialsProfiles CredentialsProfiles
        {
            get => _credentialsProfiles;
            set => _credentialsProfiles = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Properties _properties;

        [XmlElement(ElementName = "properties")]
        public Properties Properties
        {
            get => _properties;
            set => _properties = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Server> _servers;

        /// <summary>
        /// XmlElement on a list means each server element sits directly under file, with no
        /// wrapping collection element.
        /// </summary>
        [XmlElement(ElementName = "server")]
        public List<Server> Servers
        {
            get => _servers;
            set => _servers = value;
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
        private ConnectionSettings _connectionSettings;

        [XmlElement(ElementName = "connectionSettings")]
        public ConnectionSettings ConnectionSettings
        {
            get => _connectionSettings;
            set => _connectionSettings = value;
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

        /// <summary>
        /// Only the file level carries encryption settings; Group has no such member.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EncryptionSettings _encryptionSettings;

        [XmlElement(ElementName = "encryptionSettings")]
        public EncryptionSettings EncryptionSettings
        {
            get => _encryptionSettings;
            set => _encryptionSettings = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Group> _groups;

        /// <summary>
        /// Top-level groups; each Group may hold its own groups, forming the tree.
        /// </summary>
        [XmlElement(ElementName = "group")]
        public List<Group> Groups
        {
            get => _groups;
            set => _groups = value;
        }
    }
}
