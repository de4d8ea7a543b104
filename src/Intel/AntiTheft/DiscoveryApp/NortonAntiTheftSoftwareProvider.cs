/*
 * Describes, for one anti-theft vendor, how the base provider recognises its software and which
 * web page serves as a fallback. The constructor sets the log category and default host and stores
 * a web-link fallback profile. It then adds two search profiles that name the same executable
 * under a folder pattern with a wildcard segment. One treats the file as an installer to launch,
 * and the other treats it as a manager that is checked locally before a web link opens. The static
 * initializer creates the shared instance that the system-check workflow uses.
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
    class NortonAntiTheftSoftwareProvider : AntiTheftSoftwareProviderBase
    {
        protected static NortonAntiTheftSoftwareProvider _sharedInstance = new NortonAntiTheftSoftwareProvider();
        public static NortonAntiTheftSoftwareProvider SharedInstance
        {
            get { return _sharedInstance; }
        }

        public NortonAntiTheftSoftwareProvider()
        {
            LogEntryType = LogEntryType.SoftwareNorton;

            DefaultHost = "www.norton.com";

            // The fallback profile is stored apart from _cSoftwareProfiles and has no path or file
            // name.
            ISVATSoftwareProfile cService = new ISVATSoftwareProfile(this);
            cService.Description = "Norton AT Fallback Manager";
            cService.Version = 1;
            cService.SoftwareType = ISVATSoftwareProfileType.Manager;
            cService.SoftwareExecutionType = ISVATSoftwareProfileExecutionType.WebLink;
            cService.Uri = "http://antitheft.norton.com";
            cService.TechnicalSupportUri = "http://www.norton.com/support";
            FallbackManagerProfile = cService;
            
            // This installer entry has no Uri, because it runs the local file instead of opening a
            // page.
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "Norton AT",
                Version = 1,
                SoftwareType = ISVATSoftwareProfileType.Installer,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.LauncherExe,
                SoftwarePath = "%ProgramFiles(x86)%\\Norton Anti-Theft\\Engine\\*\\",
                SoftwareFileName = "ppStub.exe",
                TechnicalSupportUri = "http://www.norton.com/support"
            });

            // The path and file name match the installer entry. Only the type, the execution kind
            // and the Uri differ.
            _cSoftwareProfiles.Add(new ISVATSoftwareProfile(this)
            {
                Description = "Norton AT",
                Version = 1,
                SoftwareType = ISVATSoftwareProfileType.Manager,
                SoftwareExecutionType = ISVATSoftwareProfileExecutionType.WebLinkLocalVerify,
                SoftwarePath = "%ProgramFiles(x86)%\\Norton Anti-Theft\\Engine\\*\\",
                SoftwareFileName = "ppStub.exe",
                TechnicalSupportUri = "http://www.norton.com/support",
                Uri = "http://antitheft.norton.com"
            });
        }
    }
}
