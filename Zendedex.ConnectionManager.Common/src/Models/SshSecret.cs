/*
 * Describes one SSH connection as a Secret of the Ssh type, with host, port, login, key material,
 * terminal font, colours and tunnels. Equality compares identity, location and display fields, the
 * tunnels in order and the colour sets, and reads a null tunnel list as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Common.Models
{
    public class SshSecret : Secret, IEquatable<SshSecret>
    {
        /// <summary>
        /// Sets the secret type to Ssh through the base constructor, so every instance reports that
        /// type.
        /// </summary>
        public SshSecret() : base(SecretType.Ssh)
        {
        }

        public string ComputerName { get; set; }

        public string Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string PrivateKeyFile { get; set; }

        public byte[] PrivateKeyBuffer { get; set; }

        public string Passphrase { get; set; }

        public string CharacterSet { get; set; }

        /// <summary>
        /// The name of the terminal font
        /// </summary>
        public string Font { get; set; }

        /// <summary>
        /// The terminal font size
        /// </summary>
        public int FontSize { get; set; }

        public List<SshTunnel> Tunnels { get; set; }

        public SshTerminalColors TerminalColors { get; set; }

        public bool IsSshProxy { get; set; }

        /// <summary>
        /// The kind of credentials a CSV import names for the connection.
        /// </summary>
        public string CredentialTypeId { get; set; }

        /// <summary>
        /// Whether the object equals some other
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(SshSecret other)
        {
            // Compares identity, folder and display fields but not UserName, Password,
            // PrivateKeyBuffer, IsSshProxy or CredentialTypeId, so two secrets that differ only in
            // those count as equal. A null argument throws NullReferenceException on its first
            // property read.
            return Id == other.Id
                   && SecretRepositoryId == other.SecretRepositoryId
                   && ParentFolderId == other.ParentFolderId
                   && Name == other.Name
                   && Font == other.Font
                   && FontSize == other.FontSize
                   && ComputerName == other.ComputerName
                   && CharacterSet == other.CharacterSet
                   && Passphrase == other.Passphrase
                   && PrivateKeyFile == other.PrivateKeyFile
                   && Port == other.Port
                   && FolderPath == other.FolderPath
                   && (Tunnels ?? new List<SshTunnel>()).SequenceEqual(other.Tunnels ?? new List<SshTunnel>())
                   && FullPath == other.FullPath
                   && SshTerminalColors.Equals(TerminalColors, other.TerminalColors);

        }
    }
}
