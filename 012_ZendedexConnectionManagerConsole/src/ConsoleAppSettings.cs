using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Console
{
    /// <summary>
    /// The WPF program's settings (its AppSettings and their defaults) without its WPF assembly: the same
    /// data folder (the user's application data, "Zendedex\Connection Manager") and file names.
    /// </summary>
    internal sealed class ConsoleAppSettings : IAppSettings
    {
        private static readonly int appProcessId = Process.GetCurrentProcess().Id;

        public ApplicationMode ApplicationMode { get; set; }
        public DataFormatType StorageMode { get; set; }
        public string AppDataFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zendedex", "Connection Manager");
        public string AppSharedDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zendedex", "Connection Manager");
        public string LocalStorageFileName => "ConnectionManager.dat";
        public string AppSettingsFileName => "Settings.dat";
        public string ApprovedSsUrlStorageFileName => "ApprovedSsUrlStorage.dat";
        public string PublicKeyFingerprintStorageFileName => "PublicKeyFingerprintStorage.dat";
        public string TlsValidationBypassStorageFileName => "TlsValidationBypassStorage.dat";
        public string ProtocolHandlerFolder => Path.Combine(Path.GetTempPath(), ProtocolHandlerDefines.ProtocolHandlerFolderName);

        public UserSettings DefaultUserSettings => new UserSettings
        {
            RdpSettings = new RdpSecret
            {
                AutoExpand = true,
                IsLocalClipboardEnabled = true,
                DesktopSize = DesktopSize.Size1440x900,
                ColorDepth = ColorDepth.Bits24,
                Audio = AudioResources.Ignore,
                Port = "3389"
            },
            SshSettings = new SshSecret
            {
                CharacterSet = "10646_ucs4",
                Font = "Courier",
                FontSize = 8,
                Port = "22",
                TerminalColors = SshTerminalColors.DefaultPreset,
            },
            TabNamingSettings = new TabNamingSettings
            {
                DisplayServerNameBeforeSecretName = true,
                ReplaceLocalSecretNameWithMapped = false
            }
        };

        public bool FrequentScreenShots => false;
        public bool IsMacApp => false;
        public bool IsAppium { get; set; }
        public int ApplicationProcessId => appProcessId;
        public bool UseAltSelectAppModeUi => false;
        public bool IsAppInLockedMode => ApplicationMode == ApplicationMode.Lock;
        public int SSUrlVerificationType => 0;
        public bool SSHttpsCheckEnabled => true;
        public List<string> AllowedDomains { get; } = new List<string>();
        public bool DisableCheckCertificateRevocationList => false;
        public bool IsSavingCredentialsForLocalSecretsAllowed { get; set; }
    }
}
