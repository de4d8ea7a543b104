namespace Intel.AntiTheft.DiscoveryApp.Installer.IEC.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Intel(R) Update Manager")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string IUMFolderName
        {
            get
            {
                return ((string)(this["IUMFolderName"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AppData\\device_profile\\templates\\")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string IUMTemplatesFolderName
        {
            get
            {
                return ((string)(this["IUMTemplatesFolderName"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Registry\\")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string IUMRegistryFolderName
        {
            get
            {
                return ((string)(this["IUMRegistryFolderName"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ATDiscoveryApp")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string IUMTemplateFileName
        {
            get
            {
                return ((string)(this["IUMTemplateFileName"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ATDiscoveryAppRegistration")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string IUMRegistrationFileName
        {
            get
            {
                return ((string)(this["IUMRegistrationFileName"]));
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
