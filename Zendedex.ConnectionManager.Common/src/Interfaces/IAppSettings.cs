/*
 * Contract for application-wide settings. It exposes the current mode and storage format, which
 * can be set, and read-only folders, file names, process and platform flags, the HTTPS and URL
 * check options, and the allowed domains.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Common.Interfaces
{
    public interface IAppSettings
    {
        ApplicationMode ApplicationMode { get; set; }
        /// <summary>
        /// Typed as DataFormatType, so its values come from the storage format enum, including its
        /// aliases.
        /// </summary>
        DataFormatType StorageMode { get; set; }
        string AppDataFolder { get; set; }

        /// <summary>
        /// Folder to store shared settings
        /// </summary>
        string AppSharedDataFolder { get; }

        string LocalStorageFileName { get; }
        string AppSettingsFileName { get; }
        string ApprovedSsUrlStorageFileName { get; }
        string PublicKeyFingerprintStorageFileName { get; }
        string TlsValidationBypassStorageFileName { get; }
        string ProtocolHandlerFolder { get; }
        UserSettings DefaultUserSettings { get; }

        bool FrequentScreenShots { get; }

        /// <summary>
        /// Checks for MAC OSX App
        /// </summary>
        bool IsMacApp { get; }

        bool IsAppium { get; set; }

        int ApplicationProcessId { get; }

        bool UseAltSelectAppModeUi { get; }

        bool IsAppInLockedMode { get; }

        /// <summary>
        /// A plain int with no enum behind it in this contract, so implementations define what each
        /// value means.
        /// </summary>
        int SSUrlVerificationType { get; }

        bool SSHttpsCheckEnabled { get; }

        List<string> AllowedDomains { get; }

        bool DisableCheckCertificateRevocationList { get; }

        /// <summary>
        /// One of only four members here with a setter.
        /// </summary>
        bool IsSavingCredentialsForLocalSecretsAllowed { get; set; }
    }
}
