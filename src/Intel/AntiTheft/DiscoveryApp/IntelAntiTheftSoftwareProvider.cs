/*
 * Builds the one provider instance, whose constructor fills the base class with a log type, a
 * default host, a fallback manager profile, an ordered list of detection profiles and a trial
 * profile. The base class's FindATServiceSoftware walks that list in insertion order, so the order
 * of the Add calls decides which profile becomes MatchedProfile when several match. The first
 * match is kept, and a later one replaces it only when its type is preferred: an installer over a
 * manager when AT is not enrolled, a manager over an installer when it is. The constructor runs
 * once, from the static field initializer, so the registry read below happens when the type is
 * first initialized and is not repeated.
 */
using System.Windows;

namespace Intel.AntiTheft.DiscoveryApp
{
    /// <summary>
    /// Provides the IntelAntiTheftSoftware object model to work with
    /// </summary>
    class IntelAntiTheftSoftwareProvider : AntiTheftSoftwareProviderBase
    {

        #region "Properties"

        /// <summary>
        /// Provides access to the singleton instance
        /// </summary>
        public static IntelAntiTheftSoftwareProvider SharedInstance
        {
            // Every caller gets the same instance, so MatchedProfile, which FindATServiceSoftware
            // sets and the install and manage methods read, is shared state across all of them.
            get { return _sharedInstance; }
        }

        #endregion        

        #region "Methods"

        /// <summary>
        /// Initializes an instance of the class
        /// </summary>
        public IntelAntiTheftSoftwareProvider()
        {
            // Setup log entry type used for logging
            LogEntryType = LogEntryType.SoftwareIntel;

            // Stored on the base class for building URIs; each profile below sets its own Uri and
            // TechnicalSupportUri in full rather than deriving them from this host.
            DefaultHost = "www.vendor.example";

            // Setup fallback manager 
            ISVATSoftwareProfile fallback = new ISVATSoftwareProfile(this)
            {
                Description = "IATS Fallback Manager",
                Version = 1,
                SoftwareType = ISVATSoftwareProfileType.Manager,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.WebLink,
                Uri = "https://home.mcafee.com/secure/protected/login.aspx",
                TechnicalSupportUri = "http://www.vendor.example/ATSupport"
            };
            // The fallback is kept out of _cSoftwareProfiles, so the discovery loop never matches
            // it. FindATServiceSoftware assigns it only when AT is enrolled, the BIOS is enrolled
            // and matches, and no listed profile matched. Because it is a WebLink manager,
            // ManageATService then just opens its Uri in the browser.
            FallbackManagerProfile = fallback;

            // Setup FN management profile
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "IATS 2.0 Start Menu Shortcut",
                Version = 20,
                SoftwareType = ISVATSoftwareProfileType.Manager,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.SymbolicLink,
                SoftwarePath = "%CommonStartMenuPrograms%\\Intel AT Service\\",
                SoftwareFileName = "Intel AT Service.lnk",
                TechnicalSupportUri = "http://www.vendor.example/ATSupport"
            });

            // Setup all installation profiles

            // Get McAfee AT install path for launching installations by the AT software
            string strInstallPath = RegistryProvider.SharedInstance.ReadRegistryValue("SOFTWARE\\McAfee\\McAfeeAT\\AppInfo", "buildlocation");
            // This profile is added only when the registry value is non-empty, so the list holds
            // seven profiles with it and six without it. It sits right after the shortcut manager:
            // if both match and AT is not enrolled, the manager is picked first and this installer
            // then replaces it. If AT is enrolled, the manager is kept.
            if (string.IsNullOrEmpty(strInstallPath) == false)
            {
                // 1.5 GPA McAfee AT Installed
                _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
                {
                    Description = "McAfee AT 2.1 McATLauncher.exe",
                    Version = 20,
                    SoftwareType = ISVATSoftwareProfileType.Installer,
                    SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                    SoftwarePath = strInstallPath,
                    SoftwareFileName = "McUICnt.exe",
                    SoftwareArguments = "McATStartup.dll /home",
                    RegistryPath = "SOFTWARE\\McAfeeAntiTheft\\Settings\\AppInfo",
                    RegistryKey = "AffiliateID",
                    RegistryValueRegEx = "^969|986",
                    TechnicalSupportUri = "http://www.vendor.example/ATSupport"
                });
            }

            // 1.5 GPA Preload
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
                {
                    Description = "IATS 2.0 Preload ATLauncher.exe",
                    Version = 20,
                    SoftwareType = ISVATSoftwareProfileType.Installer,
                    SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                    SoftwarePath = "%ProgramFiles%\\McAfeeEx\\McAfeeAntiTheft\\",
                    SoftwareFileName = "ATLauncher.exe",
                    RegistryPath = "SOFTWARE\\McAfeeEx\\Updates\\Modules\\IMATPreload",
                    RegistryKey = "AffID",
                    RegistryValueRegEx = "^969|986",
                    TechnicalSupportUri = "http://www.vendor.example/ATSupport"
                });

            // 1.5 GPA Downloaded
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
                {
                    Description = "IATS 2.0 McATLauncher.exe",
                    Version = 20,
                    SoftwareType = ISVATSoftwareProfileType.Installer,
                    SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                    SoftwarePath = "%ProgramFiles%\\McAfeeAntiTheft\\*\\",
                    SoftwareFileName = "McATLauncher.exe",
                    RegistryPath = "SOFTWARE\\McAfeeAntiTheft\\Settings\\AppInfo",
                    RegistryKey = "AffiliateID",
                    RegistryValueRegEx = "^969|986",
                    TechnicalSupportUri = "http://www.vendor.example/ATSupport"
                });

            // 2.0 (1.8 release notes) OOBE
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
                {
                    Description = "IATS 2.0 OOBE ATLauncher.exe",
                    Version = 20,
                    SoftwareType = ISVATSoftwareProfileType.Installer,
                    SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                    SoftwarePath = "%ProgramFiles%\\McAfee\\MSC\\OOBE\\",
                    SoftwareFileName = "ATLauncher.exe",
                    RegistryPath = "SOFTWARE\\McAfeeEx\\Updates\\Modules\\IMATPreload",
                    RegistryKey = "AffID",
                    RegistryValueRegEx = "^969|986",
                    TechnicalSupportUri = "http://service.mcafee.com"
                });

            // 1.5 (CTO)
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
                {
                    Description = "IATS 1.5 IntelATServiceSignup.exe",
                    Version = 15,
                    SoftwareType = ISVATSoftwareProfileType.Installer,
                    SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                    SoftwarePath = "%ProgramFiles(x86)%\\Intel Corporation\\Intel AT Service signup\\",
                    SoftwareFileName = "IntelATServiceSignup.exe",
                    TechnicalSupportUri = "http://www.vendor.example/support/services/anti-theft-svc/sb/CS-032771.htm"
                });

            // Add Elrivik to profile list
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
                {
                    Description = "Elrivik IATS 2.0 Preload",
                    Version = 20,
                    SoftwareType = ISVATSoftwareProfileType.Installer,
                    SoftwareExecutionType = ISVATSoftwareProfileExecutionType.WebLinkLocalVerify,
                    SoftwarePath = "%ProgramFiles(x86)%\\ELRIVIK\\ELRIVIK_FN_Key_Utility",
                    SoftwareFileName = "VZx.exe",
                    Uri = "http://home.mcafee.com/root/campaign.aspx?cid=111357",
                    TechnicalSupportUri = "http://www.vendor.example/ATSupport"
                });

            // Setup installation profile for trial
            ISVATSoftwareProfile trial = new ISVATSoftwareProfile(this)
            {
                Description = "IATS 2.0 Trial",
                Version = 20,
                SoftwareType = ISVATSoftwareProfileType.Installer,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.WebLink,
                Uri = Properties.Settings.Default.UriTryAntiTheftService,
                TechnicalSupportUri = "http://www.vendor.example/ATSupport"
            };
            // Like the fallback, the trial profile is kept outside _cSoftwareProfiles, so
            // discovery never selects it. Its Uri is read from application settings once, when the
            // constructor runs, so a later change to that setting does not reach this instance.
            TrialProfile = trial;
        }

        #endregion

        #region "Private Fields"

        /// <summary>
        /// Stores the singleton instance
        /// </summary>
        protected static IntelAntiTheftSoftwareProvider _sharedInstance = new IntelAntiTheftSoftwareProvider();

        #endregion
    }
}
