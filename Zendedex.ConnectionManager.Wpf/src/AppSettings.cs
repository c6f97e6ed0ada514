/*
 * Exposes the application's settings through IAppSettings. Most values are read from and written
 * to the per-user Properties.Settings.Default store, and the rest come from app.config, the
 * registry, the running process or fixed values. Reading AppDataFolder may first migrate
 * previously stored user settings through Upgrade. It then normalizes the stored folder with
 * AppSettingsUtils and saves only when that changes the value. Setting the folder saves at once
 * and moves the log file. The navigation properties change settings in memory only and are not
 * saved here.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Wpf.Utills;

namespace Zendedex.ConnectionManager.Wpf
{
    public class AppSettings : IAppSettings
    {
        private const string SharedAppDataFolderPath = "Zendedex\\Connection Manager";
        /// <summary>
        /// Captured once when the type initializes, so every instance reports the same process id.
        /// </summary>
        private static readonly int appProcessId = Process.GetCurrentProcess().Id;

        public string AppDataFolder
        {
            get
            {
                // NeedUpgrade acts as a one-time flag: any non-empty value triggers Upgrade, and
                // clearing and saving it makes later reads skip the migration.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.NeedUpgrade))
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.NeedUpgrade = string.Empty;
                    Properties.Settings.Default.Save();
                }

                var resolvedAppDataFolder = AppSettingsUtils.ResolveAppDataFolder(Properties.Settings.Default.AppDataFolder);
                // Writing is skipped when resolution leaves the path unchanged, so a normal read
                // does not save the settings file.
                if (resolvedAppDataFolder != Properties.Settings.Default.AppDataFolder)
                {
                    Properties.Settings.Default.AppDataFolder = resolvedAppDataFolder;
                    Properties.Settings.Default.Save();
                }
                return resolvedAppDataFolder;
            }
            set
            {
                Properties.Settings.Default.AppDataFolder = value;
                Properties.Settings.Default.Save();
                // The log file is moved to the new folder right after it is saved.
                Log4netUtils.UpdateLogFileLocation();
            }
        }

        public string AppSharedDataFolder
        {
            get
            {
                // A machine-wide folder under CommonApplicationData, shared by all users, unlike
                // the per-user AppDataFolder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SharedAppDataFolderPath);
            }
        }

        public bool IsNavigationCollapsed
        {
            // Assigning this or NavigationWidth does not call Save, so the value stays in memory
            // until the settings are saved elsewhere.
            get => Properties.Settings.Default.IsNavigationCollapsed;
            set => Properties.Settings.Default.IsNavigationCollapsed = value;
        }

        public double NavigationWidth
        {
            get => Properties.Settings.Default.NavigationWidth;
            set => Properties.Settings.Default.NavigationWidth = value;
        }

        public string LocalStorageFileName
        {
            get
            {
                return Properties.Settings.Default.DataFileName;
            }
        }

        public string AppSettingsFileName
        {
            get
            {
                return Properties.Settings.Default.SettingsFileName;
            }
        }

        public string ApprovedSsUrlStorageFileName
        {
            get
            {
                return Properties.Settings.Default.ApprovedSsUrlStorageFileName;
            }
        }

        public string PublicKeyFingerprintStorageFileName
        {
            get
            {
                return Properties.Settings.Default.PublicKeyFingerprintStorageFileName;
            }
        }

        public string TlsValidationBypassStorageFileName
        {
            get
            {
                return Properties.Settings.Default.TlsValidationBypassStorageFileName;
            }
        }

        /// <summary>
        /// Each read builds a new UserSettings object, so a caller can change the result without
        /// affecting later defaults. Ports are kept as strings: "3389" for RDP and "22" for SSH.
        /// </summary>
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

        /// <summary>
        /// These three values are fixed and cannot be changed through this class.
        /// </summary>
        public int SSUrlVerificationType => 0;
        public bool FrequentScreenShots => false;
        public bool UseAltSelectAppModeUi => false;
        /// <summary>
        /// Rebuilt from the current temp path on each read.
        /// </summary>
        public string ProtocolHandlerFolder => Path.Combine(Path.GetTempPath(), ProtocolHandlerDefines.ProtocolHandlerFolderName);
        public ApplicationMode ApplicationMode { get; set; }
        /// <summary>
        /// Derived from ApplicationMode on each read rather than stored separately.
        /// </summary>
        public bool IsAppInLockedMode => ApplicationMode == ApplicationMode.Lock;
        public DataFormatType StorageMode { get; set; }
        public int ApplicationProcessId => appProcessId;
        public bool IsSavingCredentialsForLocalSecretsAllowed { get; set; }
        public bool SSHttpsCheckEnabled
        {
            get
            {
                // Only an explicit "no", in any letter case, turns the check off. For example,
                // "No" returns false, while "yes", "false", blank or a missing key returns true.
                // Surrounding spaces are not trimmed before the comparison, so " no " keeps the
                // check on.
                var SSHttpsCheckSetting = ConfigurationManager.AppSettings["SSHttpsCheckEnabled"];
                if(SSHttpsCheckSetting != null && SSHttpsCheckSetting.Trim() != string.Empty)
                {
                    if (SSHttpsCheckSetting.ToLowerInvariant().Equals("no"))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool IsMacApp => false;
        public bool IsAppium { get; set; }

        public List<string> AllowedDomains
        {
            get
            {
                // Any exception from the registry read gives null rather than an empty list, so
                // callers must handle null.
                try
                {
                    return RegistrySettings.GetAllowedDomains();
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Read straight from the per-user settings, with no setter here.
        /// </summary>
        public bool DisableCheckCertificateRevocationList => Properties.Settings.Default.DisableCheckCertificateRevocationList;
    }
}
