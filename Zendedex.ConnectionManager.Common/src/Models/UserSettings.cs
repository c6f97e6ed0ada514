/*
 * Holds per-user defaults for RDP and SSH connections, tab naming and local storage placement, and
 * compares two instances field by field. Equality covers only the chosen RDP, SSH and tab-naming
 * values. LocalStorageLocation, StoreLocalOnly and NavigateToUnlockedScreenAfterReconnect take no
 * part, so two settings that differ only there are equal.
 */
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Common.Models
{
    public class UserSettings : System.IEquatable<UserSettings>
    {
        public UserSettings()
        {
        }

        public RdpSecret RdpSettings { get; set; }
        public SshSecret SshSettings { get; set; }
        public TabNamingSettings TabNamingSettings { get; set; }
        // Kept for the configuration (009 ConfigurationManager): where the local storage lies, whether
        // the settings stay local only, and whether a reconnect goes straight to the unlocked screen.
        public string LocalStorageLocation { get; set; }
        public bool StoreLocalOnly { get; set; }
        public bool NavigateToUnlockedScreenAfterReconnect { get; set; }
        /// <summary>
        /// Both this and other must be non-null and must have RdpSettings and SshSettings, because
        /// those are read without null checks. TabNamingSettings is read through ?., so a missing
        /// one compares as null. Two missing ones match, but a missing one against one whose flag
        /// is false does not, since null differs from false. Shared drives and terminal colors are
        /// compared by the static helpers RdpSecret.SharedLocalDrivesEquals and
        /// SshTerminalColors.Equals, not with ==.
        /// </summary>
        public bool Equals(UserSettings other) =>
            RdpSettings.Audio == other.RdpSettings.Audio &&
           RdpSettings.AutoExpand == other.RdpSettings.AutoExpand &&
           RdpSettings.ColorDepth == other.RdpSettings.ColorDepth &&
           RdpSettings.DesktopSize == other.RdpSettings.DesktopSize &&
           RdpSettings.ShortcutsMode == other.RdpSettings.ShortcutsMode &&
           RdpSecret.SharedLocalDrivesEquals(RdpSettings.SharedLocalDrives, other.RdpSettings.SharedLocalDrives) &&
           RdpSettings.IsLocalSmartCardsEnabled == other.RdpSettings.IsLocalSmartCardsEnabled &&
           RdpSettings.IsLocalClipboardEnabled == other.RdpSettings.IsLocalClipboardEnabled &&
           RdpSettings.IsLocalPrinterEnabled == other.RdpSettings.IsLocalPrinterEnabled &&
           RdpSettings.IsLocalDrivesEnabled == other.RdpSettings.IsLocalDrivesEnabled &&
           RdpSettings.IsRecordAudio == other.RdpSettings.IsRecordAudio &&
           RdpSettings.RunAsAdmin == other.RdpSettings.RunAsAdmin &&
           SshSettings.CharacterSet == other.SshSettings.CharacterSet &&
           SshSettings.Font == other.SshSettings.Font &&
           SshSettings.FontSize == other.SshSettings.FontSize &&
           SshTerminalColors.Equals(SshSettings.TerminalColors, other.SshSettings.TerminalColors) &&
           TabNamingSettings?.DisplayServerNameBeforeSecretName == other.TabNamingSettings?.DisplayServerNameBeforeSecretName &&
           TabNamingSettings?.ReplaceLocalSecretNameWithMapped == other.TabNamingSettings?.ReplaceLocalSecretNameWithMapped;
    }
}
