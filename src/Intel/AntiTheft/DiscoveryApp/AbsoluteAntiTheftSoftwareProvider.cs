/*
 * Describes, for one anti-theft vendor, how the base provider should recognise that vendor's
 * software on this machine and where to send the user when none is found. The constructor sets the
 * log category and default host. It then builds a web-link fallback profile and appends three
 * search profiles to the inherited list. Two are manager profiles that check a local executable
 * before offering a web link, and one is an installer profile run as a launcher executable. The
 * system-check workflow reaches the one static instance through SharedInstance.
 */
using System;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.ComponentModel;
using Intel.AntiTheft.DiscoveryApp.Properties;

namespace Intel.AntiTheft.DiscoveryApp
{
    class AbsoluteAntiTheftSoftwareProvider : AntiTheftSoftwareProviderBase
    {
        /// <summary>
        /// The static initializer creates this instance, so its profiles exist before any search on
        /// it runs. The public constructor still allows separate instances.
        /// </summary>
        protected static AbsoluteAntiTheftSoftwareProvider _sharedInstance = new AbsoluteAntiTheftSoftwareProvider();
        public static AbsoluteAntiTheftSoftwareProvider SharedInstance
        {
            get { return _sharedInstance; }
        }

        public AbsoluteAntiTheftSoftwareProvider()
        {
            LogEntryType = LogEntryType.SoftwareAbsolute;

            DefaultHost = "my.absolute.com";

            ISVATSoftwareProfile cService = new ISVATSoftwareProfile(this);
            cService.Description = "Absolute AT Fallback Manager";
            cService.Version = 1;
            cService.SoftwareType = ISVATSoftwareProfileType.Manager;
            cService.SoftwareExecutionType = ISVATSoftwareProfileExecutionType.WebLink;
            cService.Uri = "http://my.absolute.com";
            cService.TechnicalSupportUri = "http://www.absolute.com/lojackforlaptops/support";
            // The fallback is held apart from _cSoftwareProfiles, so it is not one of the profiles
            // searched for. It carries only web addresses and has no path or file name.
            FallbackManagerProfile = cService;
            
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "Absolute AT",
                Version = 1,
                SoftwareType = ISVATSoftwareProfileType.Manager,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.WebLinkLocalVerify,
                SoftwarePath = "%ProgramFiles(x86)%\\Absolute Software\\Absolute Notifier\\",
                SoftwareFileName = "AbsoluteNotifier.exe",
                Uri = "http://my.absolute.com",
                TechnicalSupportUri = "http://www.absolute.com/lojackforlaptops/support"
            });

            // This second manager profile differs from the first only in its folder and file name.
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "Absolute AT",
                Version = 1,
                SoftwareType = ISVATSoftwareProfileType.Manager,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.WebLinkLocalVerify,
                SoftwarePath = "%SystemDirectory%\\",
                SoftwareFileName = "rpcnet.exe",
                Uri = "http://my.absolute.com",
                TechnicalSupportUri = "http://www.absolute.com/lojackforlaptops/support"
            });

            // Unlike the manager profiles, this one sets no Uri, because it launches a local
            // executable instead of opening a page.
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "Absolute AT Preload",
                Version = 1,
                SoftwareType = ISVATSoftwareProfileType.Installer,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                SoftwarePath = "%ProgramFiles(x86)%\\Absolute Software\\Absolute Reminder\\",
                SoftwareFileName = "AbsoluteReminder.exe",
                TechnicalSupportUri = "http://www.absolute.com/lojackforlaptops/support"
            });
        }
    }
}
