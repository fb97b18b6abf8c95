namespace GarteTro.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0")]
        public global::System.Windows.Rect AddDeviceConfigurationWindowPosition {
            get {
                return ((global::System.Windows.Rect)(this["AddDeviceConfigurationWindowPosition"]));
            }
            set {
                this["AddDeviceConfigurationWindowPosition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AddDeviceConfigurationWindowLocSizeUseCenter {
            get {
                return ((bool)(this["AddDeviceConfigurationWindowLocSizeUseCenter"]));
            }
            set {
                this["AddDeviceConfigurationWindowLocSizeUseCenter"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LQ-VIEW_help.chm")]
        public string HelpFileName {
            get {
                return ((string)(this["HelpFileName"]));
            }
            set {
                this["HelpFileName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        public string showip {
            get {
                return ((string)(this["showip"]));
            }
            set {
                this["showip"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://downloads.example/viewer-updates/")]
        public string newVersionUri {
            get {
                return ((string)(this["newVersionUri"]));
            }
            set {
                this["newVersionUri"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://downloads.example/viewer-updates/")]
        public string jalmezaDownloadUri {
            get {
                return ((string)(this["jalmezaDownloadUri"]));
            }
            set {
                this["jalmezaDownloadUri"] = value;
            }
        }
    }
}
