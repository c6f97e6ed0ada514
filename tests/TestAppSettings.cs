using System.Collections.Generic;
using System.IO;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Tests
{
    /// <summary>The Windows app's settings as far as the storages and the configuration read them.</summary>
    internal sealed class TestAppSettings : IAppSettings
    {
        public ApplicationMode ApplicationMode { get; set; }
        public DataFormatType StorageMode { get; set; }
        public string AppDataFolder { get; set; }
        public string AppSharedDataFolder => AppDataFolder;
        public string LocalStorageFileName => "LocalStorage.dat";
        public string AppSettingsFileName => "Settings.dat";
        public string ApprovedSsUrlStorageFileName => "ApprovedUrls.dat";
        public string PublicKeyFingerprintStorageFileName => "Fingerprints.dat";
        public string TlsValidationBypassStorageFileName => "TlsBypass.dat";
        public string ProtocolHandlerFolder => Path.Combine(AppDataFolder, "ProtocolHandler");
        public UserSettings DefaultUserSettings => new UserSettings
        {
            RdpSettings = new RdpSecret { AutoExpand = true, Port = "3389" },
            SshSettings = new SshSecret { Font = "Courier", FontSize = 8, Port = "22", TerminalColors = SshTerminalColors.DefaultPreset },
            TabNamingSettings = new TabNamingSettings { DisplayServerNameBeforeSecretName = true }
        };
        public bool FrequentScreenShots => false;
        public bool IsMacApp => false;
        public bool IsAppium { get; set; }
        public int ApplicationProcessId { get; set; }
        public bool UseAltSelectAppModeUi => false;
        public bool IsAppInLockedMode => false;
        public int SSUrlVerificationType => 0;
        public bool SSHttpsCheckEnabled => true;
        public List<string> AllowedDomains { get; } = new List<string>();
        public bool DisableCheckCertificateRevocationList => false;
        public bool IsSavingCredentialsForLocalSecretsAllowed { get; set; } = true;
    }
}
