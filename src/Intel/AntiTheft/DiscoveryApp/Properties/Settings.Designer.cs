namespace Intel.AntiTheft.DiscoveryApp.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://discover-at.example/Services/Logger.asmx")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string UriLoggerService
        {
            get
            {
                return ((string)(this["UriLoggerService"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public bool LogErrorDebug
        {
            get
            {
                return ((bool)(this["LogErrorDebug"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public bool LogToFile
        {
            get
            {
                return ((bool)(this["LogToFile"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ATDiscoveryApp.log")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string LogFileName
        {
            get
            {
                return ((string)(this["LogFileName"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/AntiTheft/Try")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string UriTryAntiTheftService
        {
            get
            {
                return ((string)(this["UriTryAntiTheftService"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public int ActivationCheckIntervalSeconds
        {
            get
            {
                return ((int)(this["ActivationCheckIntervalSeconds"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public int ActivationCheckTimeoutSeconds
        {
            get
            {
                return ((int)(this["ActivationCheckTimeoutSeconds"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/AntiTheft")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string UriAntiTheftLearnMore
        {
            get
            {
                return ((string)(this["UriAntiTheftLearnMore"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/AntiTheft/ShareOnFacebook")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string UriFacebookShare
        {
            get
            {
                return ((string)(this["UriFacebookShare"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/AntiTheft/ShareOnTwitter")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string UriTwitterShare
        {
            get
            {
                return ((string)(this["UriTwitterShare"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/AntiTheft/SelectService")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string UriSelectService
        {
            get
            {
                return ((string)(this["UriSelectService"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/AntiTheft/TabletSelectService")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string UriTabletSelectService
        {
            get
            {
                return ((string)(this["UriTabletSelectService"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/Privacy")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string UriPrivacy
        {
            get
            {
                return ((string)(this["UriPrivacy"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/Trademarks")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string UriTrademarks
        {
            get
            {
                return ((string)(this["UriTrademarks"]));
            }
        }

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
    }
}
