/*
 * Describes one anti-theft vendor as a set of software profiles that the rest of the app can match
 * and launch. The constructor sets the log entry type and default host, keeps a web-link manager
 * profile as the fallback, and appends a Start Menu shortcut manager and several installer
 * launchers to the inherited _cSoftwareProfiles list. One launcher is added only when a registry
 * value from RegistryProvider.ReadRegistryValue supplies its folder, so the list's contents depend
 * on the machine. Paths are stored with placeholders such as %ProgramFiles% exactly as written
 * here.
 */
using System;

namespace Intel.AntiTheft.DiscoveryApp
{
    class McAfeeAntiTheftSoftwareProvider : AntiTheftSoftwareProviderBase
    {
        /// <summary>
        /// Created by the static initializer, so the constructor and its registry read run once, on
        /// first use of the type. The profile list reflects the registry at that moment.
        /// </summary>
        protected static McAfeeAntiTheftSoftwareProvider _sharedInstance = new McAfeeAntiTheftSoftwareProvider();

        public static McAfeeAntiTheftSoftwareProvider SharedInstance
        {
            get
            {
                return _sharedInstance;
            }
        }

        /// <summary>
        /// The fallback manager (version 1) is held apart from the list. The list then receives the
        /// shortcut manager, the optional 2.1 launcher, and the remaining installers, in that
        /// order. One installer path contains a * segment and another uses %ProgramFiles(x86)%;
        /// both are stored unexpanded.
        /// </summary>
        public McAfeeAntiTheftSoftwareProvider()
        {
            // Log entries written on behalf of this provider carry its own log type.
            LogEntryType = LogEntryType.SoftwareMcAfee;

            // A bare host name with no scheme or path.
            DefaultHost = "service.mcafee.com";

            // *** MANAGER ***

            FallbackManagerProfile = new ISVATSoftwareProfile(this)
            {
                Description = "McAfee AT Fallback Manager",
                Version = 1,
                SoftwareType = ISVATSoftwareProfileType.Manager,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.WebLink,
                Uri = "https://home.mcafee.com/secure/protected/login.aspx",
                TechnicalSupportUri = "http://service.mcafee.com"
            };

            // Start Menu Shortcut
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "McAfee AT 2.0 Start Menu Shortcut",
                Version = 20,
                SoftwareType = ISVATSoftwareProfileType.Manager,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.SymbolicLink,
                SoftwarePath = @"%CommonStartMenuPrograms%\McAfee Anti-Theft\",
                SoftwareFileName = "McAfee Anti-Theft.lnk",
                TechnicalSupportUri = "http://www.atsupport.example/ATSupport"
            });

            // *** INSTALLERS ***

            // McAfee AT 2.1 IECInstallerQuery
            string strMcATPluginDllLocation = RegistryProvider.SharedInstance.ReadRegistryValue(
                @"SOFTWARE\McAfee\McAfeeAT\AppInfo",
                "buildlocation");

            // IsNullOrEmpty is needed because ReadRegistryValue returns an empty string when the
            // managed read finds nothing and null when the 64-bit fallback cannot open the key.
            if (!string.IsNullOrEmpty(strMcATPluginDllLocation))
            {
                // The registry value is used as the folder, and McUICnt.exe is launched with the
                // DLL name as its argument. The regex applies its negative lookahead at every
                // character, so a value matches only if neither substring appears anywhere:
                // "12345" and "" match, "12969" does not.
                _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
                {
                    Description = "McAfee AT 2.1 McATLauncher.exe",
                    Version = 20,
                    SoftwareType = ISVATSoftwareProfileType.Installer,
                    SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                    SoftwarePath = strMcATPluginDllLocation,
                    SoftwareFileName = "McUICnt.exe",
                    SoftwareArguments = "McATStartup.dll /home",
                    RegistryPath = @"SOFTWARE\McAfeeAntiTheft\Settings\AppInfo",
                    RegistryKey = "AffiliateID",
                    RegistryValueRegEx = "^((?!(969|986)).)*$", // UUA Slave starts with 969, Non-UUA Slave starts with 986. These are also sub-strings in our Affiliate id.
                    TechnicalSupportUri = "http://service.mcafee.com"
                });
            }

            // McAfee AT 2.0 CommerceManager
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "McAfee AT 2.0 McATLauncher.exe",
                Version = 20,
                SoftwareType = ISVATSoftwareProfileType.Installer,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                SoftwarePath = @"%ProgramFiles%\McAfeeAntiTheft\*\",
                SoftwareFileName = "McATLauncher.exe",
                RegistryPath = @"SOFTWARE\McAfeeAntiTheft\Settings\AppInfo",
                RegistryKey = "AffiliateID",
                RegistryValueRegEx = "^((?!(969|986)).)*$", // UUA Slave starts with 969, Non-UUA Slave starts with 986. These are also sub-strings in our Affiliate id.
                TechnicalSupportUri = "http://service.mcafee.com"
            });

            // McAfee AT Preload Shortcut (OEM)
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "McAfee AT 2.0 Preload Shortcut",
                Version = 20,
                SoftwareType = ISVATSoftwareProfileType.Installer,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.SymbolicLink,
                SoftwarePath = @"%ProgramFiles%\Preload\McAfee Anti-Theft\",
                SoftwareFileName = "McAfee Anti-Theft.lnk",
                TechnicalSupportUri = "http://service.mcafee.com"
            });

            // McAfeeEx AT 2.0 Launcher for Trial
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "McAfeeEx AT 2.0 Preload ATLauncher.exe",
                Version = 20,
                SoftwareType = ISVATSoftwareProfileType.Installer,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                SoftwarePath = @"%ProgramFiles%\McAfeeEx\McAfeeAntiTheft\",
                SoftwareFileName = "ATLauncher.exe",
                RegistryPath = @"SOFTWARE\McAfeeEx\Updates\Modules\IMATPreload",
                RegistryKey = "AffID",
                RegistryValueRegEx = "^((?!(969|986)).)*$", // UUA Slave starts with 969, Non-UUA Slave starts with 986. These are also sub-strings in our Affiliate id.
                TechnicalSupportUri = "http://service.mcafee.com"
            });

            // McAfee AT 2.0 Launcher for OOBE
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "McAfee AT 2.0 OOBE ATLauncher.exe",
                Version = 20,
                SoftwareType = ISVATSoftwareProfileType.Installer,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                SoftwarePath = @"%ProgramFiles%\McAfee\MSC\OOBE\",
                SoftwareFileName = "ATLauncher.exe",
                RegistryPath = @"SOFTWARE\McAfeeEx\Updates\Modules\IMATPreload",
                RegistryKey = "AffID",
                RegistryValueRegEx = "^((?!(969|986)).)*$", // UUA Slave starts with 969, Non-UUA Slave starts with 986. These are also sub-strings in our Affiliate id.
                TechnicalSupportUri = "http://service.mcafee.com"
            });

            // McAfee AT Setup Wizard
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "McAfee AT 1.5 McAfeeAntiTheftSetup.exe",
                Version = 15,
                SoftwareType = ISVATSoftwareProfileType.Installer,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                SoftwarePath = @"%ProgramFiles(x86)%\McAfee Inc\McAfee Anti Theft Setup\",
                SoftwareFileName = "McAfeeAntiTheftSetup.exe",
                TechnicalSupportUri = "http://service.mcafee.com"
            });
        }
    }
}
