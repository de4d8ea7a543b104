using System.ComponentModel;
using System.IO;
using System.Reflection;
using Intel.AntiTheft.DiscoveryApp;
using Microsoft.Win32;
using Xunit;

namespace SeltaTec.Tests
{
    public class ActivationErrorTests
    {
        [Fact]
        public void AProgramThatCannotStartEndsTheActivationInError()
        {
            var provider = new TestProvider();
            provider.MatchedProfile = provider.Add("Direct", ISVATSoftwareProfileType.Installer, ISVATSoftwareProfileExecutionType.DirectExe,
                TestFolder.Create("Direct"), "missing.exe");
            var work = new DoWorkEventArgs(provider.MatchedProfile);
            string currentDirectory = Directory.GetCurrentDirectory();
            try
            {
                typeof(ActivateATServiceWorkflow).GetMethod("DoActivateATServiceWork", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(ActivateATServiceWorkflow.SharedInstance, new object[] { new BackgroundWorker(), work });
            }
            finally
            {
                Directory.SetCurrentDirectory(currentDirectory);
            }

            Assert.True(((ActivateATServiceWorkflowResult)work.Result).Error);
        }
    }

    public class RegistryMatchTests
    {
        [Theory]
        [InlineData("969001", true)]
        [InlineData("123456", false)]
        public void AProfileMatchesOnlyARegistryValueItsPatternAccepts(string affiliateId, bool found)
        {
            using (var keys = new TestKeys())
            {
                keys.Create(Registry.LocalMachine, @"SOFTWARE\SeltaTecTests\Settings").SetValue("AffiliateID", affiliateId);
                string folder = TestFolder.Create("Registered");
                TestFolder.File(folder, "Launcher.exe");
                var provider = new TestProvider();
                var profile = provider.Add("Registered", ISVATSoftwareProfileType.Installer, ISVATSoftwareProfileExecutionType.LauncherExe, folder, "Launcher.exe");
                profile.RegistryPath = @"SOFTWARE\SeltaTecTests\Settings";
                profile.RegistryKey = "AffiliateID";
                profile.RegistryValueRegEx = "^969|986";

                Assert.Equal(found, profile.FindATServiceSoftware());
            }
        }
    }
}
