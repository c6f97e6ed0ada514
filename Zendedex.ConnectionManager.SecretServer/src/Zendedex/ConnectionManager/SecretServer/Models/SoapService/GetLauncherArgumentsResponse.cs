/*
 * XML-serializable shapes for a launcher-arguments reply, all in the urn:thesecretserver.com
 * namespace. A response wraps one result, and the result holds a list of key/value launcher
 * arguments.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zendedex.ConnectionManager.SecretServer.Models.SoapService
{
    [XmlRoot(ElementName = "LauncherArgument", Namespace = "urn:thesecretserver.com")]
    public class LauncherArgument
    {
        [XmlElement(ElementName = "Key", Namespace = "urn:thesecretserver.com")]
        public string Key { get; set; }
        [XmlElement(ElementName = "Value", Namespace = "urn:thesecretserver.com")]
        public string Value { get; set; }
    }

    [XmlRoot(ElementName = "GetLauncherArgumentsResult", Namespace = "urn:thesecretserver.com")]
    public class GetLauncherArgumentsResult
    {
        /// <summary>
        /// Because XmlElement is applied to a List, each repeated LauncherArgument element becomes
        /// one item, with no wrapping element around the list.
        /// </summary>
        [XmlElement(ElementName = "LauncherArgument", Namespace = "urn:thesecretserver.com")]
        public List<LauncherArgument> LauncherArgument { get; set; }
    }

    [XmlRoot(ElementName = "GetLauncherArgumentsResponse", Namespace = "urn:thesecretserver.com")]
    public class GetLauncherArgumentsResponse
    {
        [XmlElement(ElementName = "GetLauncherArgumentsResult", Namespace = "urn:thesecretserver.com")]
        public GetLauncherArgumentsResult GetLauncherArgumentsResult { get; set; }
        /// <summary>
        /// Binds an attribute named xmlns to a plain string.
        /// </summary>
        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
    }


}
