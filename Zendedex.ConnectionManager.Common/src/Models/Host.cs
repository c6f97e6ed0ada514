using System;

namespace Zendedex.ConnectionManager.Common.Models
{
    using System.ComponentModel.DataAnnotations;
    using Constants;

    /// <summary>
    /// A machine Agent Host
    /// </summary>
    public class Host: IEquatable<Host>
    {

        /// <summary>
        /// Equality by ComputerName
        /// </summary>
        public bool Equals( Host other )
        {
            // The comparison is ordinal and case-sensitive, and Port is ignored, so one machine on
            // two ports counts as equal. Two hosts that both have a null ComputerName are equal.
            return other != null && ComputerName == other.ComputerName;
        }

        /// <summary>
        /// The name of the computer
        /// </summary>
        public string ComputerName { get; set; }

        /// <summary>
        /// The agent port
        /// </summary>
        public string Port { get; set; }
    }
}
