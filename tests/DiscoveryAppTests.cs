using System;
using System.IO;
using System.Text.RegularExpressions;
using Intel.AntiTheft.DiscoveryApp;
using Xunit;

namespace SeltaTec.Tests
{
    public class DiscoverySettingsTests
    {
        [Fact]
        public void ReadsAPresentSettingAndFallsBackToTheDefaultWhenAbsentOrRefused()
        {
            DiscoverySettings.Use("startminimized", "True", "SubmitMetrics", "1");

            Assert.True(ExternalSettingsManager.SharedInstance.StartMinimized());
            Assert.True(ExternalSettingsManager.SharedInstance.OfferIATSTrial());
            Assert.False(ExternalSettingsManager.SharedInstance.AutoStartSingleISV());
            // bool.Parse refuses "1": the error is logged and the default (true) is kept.
            Assert.True(ExternalSettingsManager.SharedInstance.SubmitMetrics());
            Assert.Contains("Error : String was not recognized as a valid Boolean.", LoggingProvider.SharedInstance.LogToString());
        }

        [Fact]
        public void BothProgramsReadTheShippedConfigSettingsFile()
        {
            var document = new System.Xml.XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.settings"));
            document.SelectSingleNode("//Setting[@Name='ApplicationIsInstalled']").InnerText = "true";
            document.SelectSingleNode("//Setting[@Name='EnableNotifications']").InnerText = "false";
            DiscoverySettings.Use(document);
            NotifierSettings.Use(document);

            Assert.True(ExternalSettingsManager.SharedInstance.ApplicationIsInstalled());
            Assert.False(Intel.AntiTheft.DiscoveryApp.Notifier.IEC.ExternalSettingsManager.SharedInstance.EnableNotifications());
        }
    }

    public class RunLogTests
    {
        [Fact]
        public void EndLoggingWritesEachEntryAsALineThenTheSeparator()
        {
            DiscoverySettings.Use("SubmitMetrics", "false");
            string logFile = Path.Combine(Path.GetTempPath(), Intel.AntiTheft.DiscoveryApp.Properties.Settings.Default.LogFileName);
            File.Delete(logFile);

            string marker = Guid.NewGuid().ToString();
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, marker);
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.ATCapable, "True");
            LoggingProvider.SharedInstance.EndLogging();

            string[] lines = File.ReadAllLines(logFile);
            int at = Array.FindIndex(lines, line => line.EndsWith(" - Informational : " + marker));
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\dZ - Informational : ", lines[at]);
            Assert.EndsWith(" - ATCapable : True", lines[at + 1]);
            Assert.Equal(new string('-', 80), lines[lines.Length - 1]);
        }
    }

    public class FindATServiceSoftwareTests
    {
        readonly string _folder = TestFolder.Create("Software");
        readonly TestProvider _provider = new TestProvider();

        ISVATSoftwareProfile Found(string description, ISVATSoftwareProfileType type)
        {
            TestFolder.File(_folder, description + ".exe");
            return _provider.Add(description, type, ISVATSoftwareProfileExecutionType.LauncherExe, _folder, description + ".exe");
        }

        [Fact]
        public void EnrolledWithTheBiosNamingAnotherServiceFindsNothing()
        {
            Found("Manager", ISVATSoftwareProfileType.Manager);

            Assert.Equal(0, _provider.FindATServiceSoftware(true, true, false));
            Assert.Null(_provider.MatchedProfile);
        }

        [Fact]
        public void NotEnrolledAnInstallerReplacesAManager()
        {
            Found("Manager", ISVATSoftwareProfileType.Manager);
            _provider.Add("Missing", ISVATSoftwareProfileType.Installer, ISVATSoftwareProfileExecutionType.LauncherExe, _folder, "Missing.exe");
            var installer = Found("Installer", ISVATSoftwareProfileType.Installer);
            Found("Second installer", ISVATSoftwareProfileType.Installer);

            Assert.Equal(1, _provider.FindATServiceSoftware(false, false, false));
            Assert.Same(installer, _provider.MatchedProfile);
        }

        [Fact]
        public void EnrolledAManagerReplacesAnInstaller()
        {
            Found("Installer", ISVATSoftwareProfileType.Installer);
            var manager = Found("Manager", ISVATSoftwareProfileType.Manager);

            Assert.Equal(1, _provider.FindATServiceSoftware(true, false, false));
            Assert.Same(manager, _provider.MatchedProfile);
        }

        [Fact]
        public void EnrolledWithABiosMatchAndNothingFoundFallsBackToTheManager()
        {
            _provider.Add("Missing", ISVATSoftwareProfileType.Manager, ISVATSoftwareProfileExecutionType.LauncherExe, _folder, "Missing.exe");

            Assert.Equal(1, _provider.FindATServiceSoftware(true, true, true));
            Assert.Same(_provider.FallbackManagerProfile, _provider.MatchedProfile);
        }

        [Fact]
        public void AWildcardFolderResolvesToTheFolderWithAPeriod()
        {
            TestFolder.File(Path.Combine(_folder, "Common"), "Launcher.exe");
            TestFolder.File(Path.Combine(_folder, "2.0.1"), "Launcher.exe");
            var profile = _provider.Add("Versioned", ISVATSoftwareProfileType.Installer, ISVATSoftwareProfileExecutionType.LauncherExe,
                Path.Combine(_folder, "*") + Path.DirectorySeparatorChar, "Launcher.exe");

            Assert.Equal(1, _provider.FindATServiceSoftware(false, false, false));
            Assert.Equal(Path.Combine(_folder, "2.0.1"), profile.MatchedSoftwarePath);
        }
    }

    public class ParseTDTAvailabilityTests
    {
        [Theory]
        [InlineData(IntelCheckTDTProvider.CHKTDT_ENROLLED, 1, true, true, false)]
        [InlineData(IntelCheckTDTProvider.CHKTDT_NOT_ENROLLED, 3, true, false, false)]
        [InlineData(IntelCheckTDTProvider.CHKTDT_NOT_ENROLLED, 2, false, false, false)]
        [InlineData(IntelCheckTDTProvider.CHKTDT_OSBR_ONLY, 4, true, false, true)]
        [InlineData(IntelCheckTDTProvider.CHKTDT_OSBR_ONLY, 1, false, false, true)]
        [InlineData(IntelCheckTDTProvider.CHKTDT_SIMULATOR_ONLY, 3, false, false, false)]
        [InlineData(IntelCheckTDTProvider.CHKTDT_FAILURE, 3, false, false, false)]
        public void StatusAndClientVersionGiveCapableEnrolledAndOsbrOnly(int status, int clientVersion, bool capable, bool enrolled, bool osbrOnly)
        {
            bool bCapable, bEnrolled, bOsbrOnly;
            IntelCheckTDTProvider.SharedInstance.ParseTDTAvailability(status, (IntelCheckTDTProvider.TDT_CLIENT_VERSION)clientVersion, out bCapable, out bEnrolled, out bOsbrOnly);

            Assert.Equal(new[] { capable, enrolled, osbrOnly }, new[] { bCapable, bEnrolled, bOsbrOnly });
        }
    }

    public class CryptoProviderTests
    {
        [Fact]
        public void HashesToTheKnownSha256Digest()
        {
            Assert.Equal("ungWv48Bz+pBQUDeXa4iI7ADYaOWF3qctBD/YfIAFa0=", CryptoProvider.SharedInstance.SHA256HashAsBase64String("abc"));
        }
    }
}
