/*
 * Maps a server element by composing the other section classes. Each property is a nested object
 * deserialized from the child element named in its attribute, and a missing child leaves that
 * property null.
 */
namespace Zendedex.ConnectionManager.ExternalStorage.Models.RdcMan
{
    /// <summary>
    /// Unlike the section classes, Server has no inherit attribute of its own.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "server")]
    public class Server
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "properties")]
        public Properties Properties { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "logonCredentials")]
        public LogonCredentials LogonCredentials { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "gatewaySettings")]
        public GatewaySettings GatewaySettings { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "remoteDesktop")]
        public RemoteDesktop RemoteDesktop { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "localResources")]
        public LocalResources LocalResources { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "connectionSettings")]
        public ConnectionSettings ConnectionSettings { get; set; }
    }
}
