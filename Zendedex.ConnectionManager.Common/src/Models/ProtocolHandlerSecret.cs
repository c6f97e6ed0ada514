using System;

namespace Zendedex.ConnectionManager.Common.Models
{
    /// <summary>
    /// A secret supporting the use of the Secret Server Protocol Handler
    /// </summary>
    public class ProtocolHandlerSecret : SecretServerSecret
    {
        /// <summary>
        /// The URL to send the Protocol Handler
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The GUID of the Secret Server Secret
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// The session GUID
        /// </summary>
        public string SessionGuid { get; set; }

        /// <summary>
        /// The launcher type for this session
        /// </summary>
        public string LauncherType { get; set; }

        /// <summary>
        /// The API version to use when dialoging with SS
        /// </summary>
        public string ApiVersion { get; set; }

        /// <summary>
        /// Whether or not to bypass HTTPS errors
        /// </summary>
        public bool BypassHttpsErrors;
    }
}
