namespace Zendedex.ConnectionManager.Wpf.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Gets or sets the application data folder
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("%appdata%\\Zendedex\\Connection Manager")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string AppDataFolder {
            get {
                return ((string)(this["AppDataFolder"]));
            }
            set {
                this["AppDataFolder"] = value;
            }
        }

        /// <summary>
        /// Gets the log file name
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("ConnectionManager.log")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string LogFileName {
            get {
                return ((string)(this["LogFileName"]));
            }
        }

        /// <summary>
        /// Gets the data file name
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("ConnectionManager.dat")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DataFileName {
            get {
                return ((string)(this["DataFileName"]));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is navigation collapsed
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsNavigationCollapsed {
            get {
                return ((bool)(this["IsNavigationCollapsed"]));
            }
            set {
                this["IsNavigationCollapsed"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the width of the navigation width
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("0")]
        public double NavigationWidth {
            get {
                return ((double)(this["NavigationWidth"]));
            }
            set {
                this["NavigationWidth"] = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether do not check https
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableHttpsCheck {
            get {
                return ((bool)(this["DisableHttpsCheck"]));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether it need upgrade from previous version
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("true")]
        public string NeedUpgrade {
            get {
                return ((string)(this["NeedUpgrade"]));
            }
            set {
                this["NeedUpgrade"] = value;
            }
        }

        /// <summary>
        /// Specifies if the app should run the update check on startup (by default yes)
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("True")]
        public string UpdateOnStartup {
            get {
                return ((string)(this["UpdateOnStartup"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableCheckCertificateRevocationList {
            get {
                return ((bool)(this["DisableCheckCertificateRevocationList"]));
            }
            set {
                this["DisableCheckCertificateRevocationList"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Column Settings
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.AvoidSpecifyingCultureInfo", "CA1303:SpecifyCultureInfo", MessageId = "System.Configuration.ApplicationSettingsBase.set_Item(System.String,System.Object)", Justification = "string")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("")]
        public string ColumnSettings {
            get {
                return ((string)(this["ColumnSettings"]));
            }
            set {
                this["ColumnSettings"] = value;
            }
        }

        /// <summary>
        /// Gets the file name of the session-specific settings encrypted DAT file
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("Settings.dat")]
        public string SettingsFileName {
            get {
                return ((string)(this["SettingsFileName"]));
            }
        }

        /// <summary>
        /// Gets the approved Secret Server URL DAT File
        /// </summary>
        [System.Configuration.ApplicationScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ApprovedSsUrlStorage.dat")]
        public string ApprovedSsUrlStorageFileName {
            get {
                return ((string)(this["ApprovedSsUrlStorageFileName"]));
            }
        }

        /// <summary>
        /// Gets the SSH public key fingerprint DAT file
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PublicKeyFingerprintStorage.dat")]
        public string PublicKeyFingerprintStorageFileName {
            get {
                return ((string)(this["PublicKeyFingerprintStorageFileName"]));
            }
        }

        /// <summary>
        /// Gets the name of the tls validation bypass storage file.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("TlsValidationBypassStorage.dat")]
        public string TlsValidationBypassStorageFileName {
            get {
                return ((string)(this["TlsValidationBypassStorageFileName"]));
            }
        }
        
        /// <summary>
        /// Gets or sets the width of the properties panel
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.MaintainabilityRules", "SA1600:ElementsMustBeDocumented", Justification = "auto generated")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("250")]
        public double PropertiesPanelWidth {
            get {
                return ((double)(this["PropertiesPanelWidth"]));
            }
            set {
                this["PropertiesPanelWidth"] = value;
            }
        }

        /// <summary>
        /// Gets how grid rows are highlighted for a context menu: "RightClick" or "CheckBox"
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RightClick")]
        public string HighlightGridOption {
            get {
                return ((string)(this["HighlightGridOption"]));
            }
        }
    }
}
