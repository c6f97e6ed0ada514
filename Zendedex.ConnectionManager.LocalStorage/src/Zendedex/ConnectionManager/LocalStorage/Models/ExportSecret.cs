/*
 * Carries one exported connection as a flat set of settable properties with no logic. It holds the
 * identity and folder placement, then fields used by both kinds, then RDP-only and SSH-only
 * settings. Nested values such as credentials, tunnels and terminal colors are held as references
 * to the common model types. Nothing here forces the members of the unused kind to be empty; that
 * is left to whoever fills the object.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// An RDP or SSH secret in an export file; Type tells which, and the members of the other kind
    /// stay empty.
    /// </summary>
    public class ExportSecret
    {
        /// <summary>
        /// Both groups of members exist on every instance, so code that reads an export should
        /// check this value before trusting either the RDP or the SSH members.
        /// </summary>
        public SecretType Type { get; set; }
        public string Id { get; set; }
        public string ParentFolderId { get; set; }
        public string Name { get; set; }
        public bool IsFavorite { get; set; }
        public ExportCredentials Credentials { get; set; }

        // Both kinds
        public string ComputerName { get; set; }
        /// <summary>
        /// Held as a string, unlike SshProxyPort, so no numeric check happens at this level.
        /// </summary>
        public string Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        // RDP
        public string Domain { get; set; }
        public ColorDepth ColorDepth { get; set; }
        public DesktopSize DesktopSize { get; set; }
        public int CustomWidth { get; set; }
        public int CustomHeight { get; set; }
        public AudioResources Audio { get; set; }
        public WindowsShortcutsMode ShortcutsMode { get; set; }
        public bool IsLocalSmartCardsEnabled { get; set; }
        public bool IsLocalClipboardEnabled { get; set; }
        public bool IsLocalPrinterEnabled { get; set; }
        public bool IsLocalDrivesEnabled { get; set; }
        public bool IsRecordAudio { get; set; }
        public bool RunAsAdmin { get; set; }
        public bool AutoExpand { get; set; }
        public bool UseSshProxy { get; set; }
        public string SshProxyHost { get; set; }
        public int SshProxyPort { get; set; }
        public string SshProxyUserName { get; set; }
        public string SshProxyPassword { get; set; }
        public string SshPublicKeyFingerPrint { get; set; }
        /// <summary>
        /// The array and list members start as null, like every auto-property here, so readers must
        /// handle a missing collection as well as an empty one.
        /// </summary>
        public string[] SharedLocalDrives { get; set; }
        public string RemoteComputer { get; set; }
        public bool IsRdpProxy { get; set; }

        // SSH
        public string PrivateKeyFile { get; set; }
        public string Passphrase { get; set; }
        public string CharacterSet { get; set; }
        public string Font { get; set; }
        public int FontSize { get; set; }
        public List<SshTunnel> Tunnels { get; set; }
        public SshTerminalColors TerminalColors { get; set; }
        public bool IsSshProxy { get; set; }
    }
}
