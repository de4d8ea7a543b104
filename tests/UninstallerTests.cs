/*
 * Checks the uninstall steps: removing the protocol handler key, the Detect\AT key and one Run
 * value from the registry, then removing the update-manager registration folder and one template
 * file from disk. Registry keys are made through TestKeys, so anything the uninstaller leaves
 * behind is deleted at the end. The file test deletes the whole update-manager folder in finally.
 */
using System;
using System.IO;
using Intel.AntiTheft.DiscoveryApp.Uninstaller.IEC;
using Microsoft.Win32;
using Xunit;

namespace SeltaTec.Tests
{
    /// <summary>
    /// Joining the ATD key collection keeps this class from running alongside other tests that
    /// touch the same HKLM keys.
    /// </summary>
    [Collection("ATD key")]
    public class UninstallerTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UninstallRegistrySettingsRemovesTheProtocolKeyDetectionKeyAndRunValue(bool detectionKeyPresent)
        {
            using (var keys = new TestKeys())
            {
                keys.Create(Registry.ClassesRoot, @"intelat\shell\open\command");
                // When AT is created, its parent Detect must survive the uninstall; when it is
                // not, Detect is never created and must stay absent.
                if (detectionKeyPresent)
                {
                    keys.Create(AtdKeyFixture.LocalMachine64, @"SOFTWARE\Intel\IEC\Detect\AT").SetValue("Notification", 1);
                }
                RegistryKey run = keys.Create(AtdKeyFixture.LocalMachine64, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
                // Only the notifier's value should be removed; Other checks that the rest of Run
                // is left as it was.
                run.SetValue("IntelAntiTheftDiscoveryAppIECNotifier", "SeltaTecIECNotifier.exe");
                run.SetValue("Other", "other.exe");

                RegistryProvider.UninstallRegistrySettings();

                Assert.Null(Registry.ClassesRoot.OpenSubKey("intelat"));
                Assert.Equal(detectionKeyPresent, AtdKeyFixture.LocalMachine64.OpenSubKey(@"SOFTWARE\Intel\IEC\Detect") != null);
                Assert.Null(AtdKeyFixture.LocalMachine64.OpenSubKey(@"SOFTWARE\Intel\IEC\Detect\AT"));
                Assert.Equal(new[] { "Other" }, run.GetValueNames());
            }
        }

        [Fact]
        public void UninstallIUMATDFilesRemovesTheRegistrationFileItsFolderAndTheTemplate()
        {
            // The paths come from the provider itself, so the files land where the uninstaller
            // looks.
            string registrationFolder = IntelUpdateManagerProvider.IUMATDRegistrationFolderPath();
            string templatesFolder = IntelUpdateManagerProvider.IUMATDTemplatesFolderPath();
            string registration = TestFolder.File(registrationFolder, "ATDiscoveryAppRegistration.xml", "<Registration />");
            string template = TestFolder.File(templatesFolder, "ATDiscoveryApp.xml", "<Template />");
            string otherTemplate = TestFolder.File(templatesFolder, "Other.xml", "<Template />");
            try
            {
                IntelUpdateManagerProvider.UninstallIUMATDFiles();

                Assert.False(Directory.Exists(registrationFolder));
                Assert.False(File.Exists(template));
                Assert.True(File.Exists(otherTemplate));
            }
            finally
            {
                // Removes the whole update-manager folder, including the template folder and the
                // Other.xml left in it.
                Directory.Delete(IntelUpdateManagerProvider.IUMFolderPath(), true);
            }
        }
    }
}
