/*
 * Models one RDP connection as a Secret: the target host, port and credentials, the display and
 * local-resource redirection options, the SSH proxy settings and the logon options a CSV import
 * brings. The constructor passes SecretType.Rdp to the base, and because Secret's Type setter is
 * private, this fixes the kind for the object's life. Equals compares the inherited identity and
 * path fields and most RDP fields one by one. It hands the drive list to SharedLocalDrivesEquals
 * so that null and empty lists match.
 */
namespace Zendedex.ConnectionManager.Common.Models
{
    using System;
    using System.Linq;
    using Constants;

    public class RdpSecret : Secret, IEquatable<RdpSecret>, SshProxySecret
    {
        public RdpSecret(): base(SecretType.Rdp)
        {
        }

        public string Domain { get; set; }

        public string ComputerName { get; set; }
        /// <summary>
        /// Kept as text, so Equals compares it as a string: "3389" and "03389" count as different
        /// ports.
        /// </summary>
        public string Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        // RDP-specific information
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
        /// <summary>
        /// Equals compares this flag, every SshProxy field and SshPublicKeyFingerPrint, each on its
        /// own value.
        /// </summary>
        public bool UseSshProxy { get; set; }
        public string SshProxyHost { get; set; }
        public int SshProxyPort { get; set; }
        public string SshProxyUserName { get; set; }
        public string SshProxyPassword { get; set; }
        public string SshPublicKeyFingerPrint { get; set; }
        /// <summary>
        /// May be null or empty, which Equals treats as the same; when both lists have items, their
        /// element order counts.
        /// </summary>
        public string[] SharedLocalDrives { get; set; }
        public string RemoteComputer { get; set; }
        public bool IsRdpProxy { get; set; }

        /// <summary>
        /// Logon and redirection options a CSV import can carry.
        /// </summary>
        public string LogonUserName { get; set; }
        public string LogonType { get; set; }
        public bool AutoLogin { get; set; }
        public bool RedirectPorts { get; set; }
        public bool UseRestrictedAdmin { get; set; }
        public bool RemoteRestrictedAdminMode { get; set; }

        /// <summary>
        ///     Nullsafe and empty-set safe SharedLocalDrives check
        /// </summary>
        public static bool SharedLocalDrivesEquals(string[] one, string[] other)
        {
            // Both sides absent, null or empty, is a match: null against new string[0] gives true.
            if ((one == null || one.Length == 0) && (other == null || other.Length == 0))
                return true;
            // From here at least one side has items, so an absent side on either end is a
            // mismatch.
            if (other == null || other.Length == 0)
                return false;
            if (one == null || one.Length == 0)
                return false;
            // Both have items: lengths, order and each case-sensitive string must agree, so
            // {"C:","D:"} against {"D:","C:"} gives false.
            return one.SequenceEqual(other);

        }

        public bool Equals(RdpSecret other)
        {
            // IsRdpProxy, the CSV logon options, Description, Tags and BulkOpenContext take no
            // part, so secrets differing only there compare equal; string fields compare by exact,
            // case-sensitive value.
            return (
                Id == other.Id &&
                SecretRepositoryId == other.SecretRepositoryId &&
                ParentFolderId == other.ParentFolderId &&
                Name == other.Name &&
                Audio == other.Audio &&
                ColorDepth == other.ColorDepth &&
                ComputerName == other.ComputerName &&
                DesktopSize == other.DesktopSize &&
                ShortcutsMode == other.ShortcutsMode &&
                IsLocalSmartCardsEnabled == other.IsLocalSmartCardsEnabled &&
                IsLocalClipboardEnabled == other.IsLocalClipboardEnabled &&
                IsLocalPrinterEnabled == other.IsLocalPrinterEnabled &&
                IsLocalDrivesEnabled == other.IsLocalDrivesEnabled &&
                Password == other.Password &&
                Port == other.Port &&
                UserName == other.UserName &&
                IsRecordAudio == other.IsRecordAudio &&
                FolderPath == other.FolderPath &&
                FullPath == other.FullPath &&
                CustomHeight == other.CustomHeight &&
                CustomWidth == other.CustomWidth &&
                AutoExpand == other.AutoExpand &&
                UseSshProxy == other.UseSshProxy &&
                SshProxyHost == other.SshProxyHost &&
                SshProxyPort == other.SshProxyPort &&
                SshProxyUserName == other.SshProxyUserName &&
                SshProxyPassword == other.SshProxyPassword &&
                SshPublicKeyFingerPrint == other.SshPublicKeyFingerPrint &&
                SharedLocalDrivesEquals(SharedLocalDrives, other.SharedLocalDrives) &&
                RemoteComputer == other.RemoteComputer &&
                Domain == other.Domain &&
                RunAsAdmin == other.RunAsAdmin
            );
        }
    }
}
