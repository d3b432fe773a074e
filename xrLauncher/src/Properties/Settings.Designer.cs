namespace xrLauncher.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.4.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://files.example")]
        public string BaseCloudUrl {
            get {
                return ((string)(this["BaseCloudUrl"]));
            }
            set {
                this["BaseCloudUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("api/launcher/latest")]
        public string LauncherLatestVersion {
            get {
                return ((string)(this["LauncherLatestVersion"]));
            }
            set {
                this["LauncherLatestVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("api/game/latest-update/info")]
        public string GameUpdateLatestVersion {
            get {
                return ((string)(this["GameUpdateLatestVersion"]));
            }
            set {
                this["GameUpdateLatestVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("api/game/get")]
        public string GameLatestVersion {
            get {
                return ((string)(this["GameLatestVersion"]));
            }
            set {
                this["GameLatestVersion"] = value;
            }
        }
    }
}
