/*
 * Describes one port forward of an SSH connection, from a local port to a destination server and
 * port, all as strings, with value equality over those three fields.
 */
using System;

namespace Zendedex.ConnectionManager.Common.Models
{
    public class SshTunnel : IEquatable<SshTunnel>
    {
        public string LocalPort { get; set; }

        public string DestinationServer { get; set; }

        public string DestinationPort { get; set; }

        /// <summary>
        /// Whether the object equals some other
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(SshTunnel other)
        {
            // Ordinal comparison of all three strings; SshSecret.Equals relies on it through
            // SequenceEqual. A null argument throws.
            return LocalPort == other.LocalPort && DestinationServer == other.DestinationServer &&
                   DestinationPort == other.DestinationPort;
        }
    }
}
