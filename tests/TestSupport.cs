/*
 * Shared helpers for the tests. They provide an in-memory settings document handed to settings
 * managers through a protected cache, a fixed start-menu folder, a provider whose profiles are
 * built in code, uniquely named temp folders and files, and registry keys that remove themselves.
 * For each path, TestKeys records only its topmost missing key, so disposal deletes the subtree it
 * created and leaves keys that already existed. AtdKeyFixture creates the ATD key once and gives
 * the same open key to every class in the "ATD key" collection, and xUnit runs those classes one
 * after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace SeltaTec.Tests
{
    /// <summary>
    /// Builds a config.settings document; Mono cannot load the file from a file: URI, so each
    /// settings manager is handed the parsed document through its protected cache.
    /// </summary>
    static class ConfigSettings
    {
        /// <summary>
        /// Builds Configuration/Settings with one Setting per pair, taking Name from the even index
        /// and the text from the next; ("SubmitMetrics", "true") gives a Setting named
        /// SubmitMetrics with text true.
        /// </summary>
        public static XmlDocument Document(params string[] nameValuePairs)
        {
            var document = new XmlDocument();
            var settings = document.CreateElement("Settings");
            // AppendChild returns the node it appended, so the chain puts Configuration under the
            // document and Settings under Configuration.
            document.AppendChild(document.CreateElement("Configuration")).AppendChild(settings);
            for (int i = 0; i < nameValuePairs.Length; i += 2)
            {
                var setting = document.CreateElement("Setting");
                setting.SetAttribute("Name", nameValuePairs[i]);
                setting.InnerText = nameValuePairs[i + 1];
                settings.AppendChild(setting);
            }
            return document;
        }
    }

    /// <summary>
    /// Works like NotifierSettings but sets the cache on a different base class, the discovery
    /// app's settings manager.
    /// </summary>
    class DiscoverySettings : Intel.AntiTheft.DiscoveryApp.ExternalSettingsManager
    {
        public static void Use(params string[] nameValuePairs)
        {
            Use(ConfigSettings.Document(nameValuePairs));
        }

        public static void Use(XmlDocument document)
        {
            _xmlDocumentExternalConfig = document;
        }
    }

    /// <summary>Points %CommonStartMenuPrograms% at a test folder, as shell32 is not there to ask.</summary>
    class StartMenu : Intel.AntiTheft.DiscoveryApp.ISVATSoftwareProfile
    {
        /// <summary>
        /// Created once per process, on first use of StartMenu, so every test shares the same
        /// folder.
        /// </summary>
        public static readonly string ProgramsFolder = TestFolder.Create("StartMenuPrograms");

        /// <summary>
        /// The private constructor means no instance is made; the class only reaches the base's
        /// protected static field.
        /// </summary>
        StartMenu() : base(null) { }

        static StartMenu()
        {
            // Static field initializers run before this body, so ProgramsFolder is already set
            // when it is copied into the base's field.
            _strCommonStartMenuProgramsFolderPath = ProgramsFolder;
        }

        /// <summary>
        /// Has no body; calling it runs the static constructor if it has not run yet, and that sets
        /// the folder path.
        /// </summary>
        public static void Use()
        {
        }
    }

    /// <summary>A provider whose profiles the test hands in.</summary>
    class TestProvider : Intel.AntiTheft.DiscoveryApp.AntiTheftSoftwareProviderBase
    {
        public TestProvider()
        {
            StartMenu.Use();
            LogEntryType = Intel.AntiTheft.DiscoveryApp.LogEntryType.SoftwareIntel;
            // The fallback manager is a WebLink profile with no path or file name, built without
            // being added to _cSoftwareProfiles.
            FallbackManagerProfile = Profile("Fallback manager", Intel.AntiTheft.DiscoveryApp.ISVATSoftwareProfileType.Manager,
                Intel.AntiTheft.DiscoveryApp.ISVATSoftwareProfileExecutionType.WebLink, null, null);
        }

        public Intel.AntiTheft.DiscoveryApp.ISVATSoftwareProfile Add(string description, Intel.AntiTheft.DiscoveryApp.ISVATSoftwareProfileType type,
            Intel.AntiTheft.DiscoveryApp.ISVATSoftwareProfileExecutionType execution, string path, string fileName)
        {
            var profile = Profile(description, type, execution, path, fileName);
            // Added profiles join the provider's list, and the returned one lets a test set
            // MatchedProfile or start it.
            _cSoftwareProfiles.Add(profile);
            return profile;
        }

        Intel.AntiTheft.DiscoveryApp.ISVATSoftwareProfile Profile(string description, Intel.AntiTheft.DiscoveryApp.ISVATSoftwareProfileType type,
            Intel.AntiTheft.DiscoveryApp.ISVATSoftwareProfileExecutionType execution, string path, string fileName)
        {
            return new Intel.AntiTheft.DiscoveryApp.ISVATSoftwareProfile(this)
            {
                Description = description,
                SoftwareType = type,
                SoftwareExecutionType = execution,
                SoftwarePath = path,
                SoftwareFileName = fileName
            };
        }
    }

    /// <summary>Folders under the temp folder, with no period in the path above them (a wildcard match looks for one).</summary>
    static class TestFolder
    {
        public static string Create(string name)
        {
            // The GUID in N format is 32 hex digits with no hyphens, so each folder is unique and
            // adds no period to the path.
            string path = Path.Combine(Path.GetTempPath(), "SeltaTecTests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string File(string folder, string name, string text = "")
        {
            // Creates the folder as well, so callers may pass a folder that does not exist yet, as
            // the uninstaller tests do.
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            // Overwrites any existing file; with the default text the file is empty.
            System.IO.File.WriteAllText(path, text);
            return path;
        }
    }

    /// <summary>Creates registry keys and deletes on disposal the topmost key of each that it made.</summary>
    sealed class TestKeys : IDisposable
    {
        readonly List<Tuple<RegistryKey, string>> _created = new List<Tuple<RegistryKey, string>>();

        public RegistryKey Create(RegistryKey root, string path)
        {
            // Walks the path prefixes from the first part down, and the first that does not exist
            // is the topmost key this call creates. For A\B\C with A present and B missing, A\B is
            // recorded, and deleting it later also removes C.
            string[] parts = path.Split('\\');
            for (int i = 1; i <= parts.Length; i++)
            {
                string partial = string.Join("\\", parts, 0, i);
                using (RegistryKey existing = root.OpenSubKey(partial))
                {
                    if (existing == null)
                    {
                        _created.Add(Tuple.Create(root, partial));
                        // Everything below the first missing prefix is new too, so the walk stops
                        // there; when every part exists, nothing is recorded and Dispose leaves
                        // the key alone.
                        break;
                    }
                }
            }
            // CreateSubKey opens the key writable whether or not it already existed.
            return root.CreateSubKey(path);
        }

        public void Dispose()
        {
            foreach (var key in _created)
            {
                // With false, a key already deleted elsewhere raises no error.
                key.Item1.DeleteSubKeyTree(key.Item2, false);
            }
        }
    }

    /// <summary>
    /// HKLM\SOFTWARE\Intel\ATD in the 64-bit view, made once for every test that reads or writes
    /// it: both registry providers keep the key open for the process.
    /// </summary>
    public sealed class AtdKeyFixture : IDisposable
    {
        readonly TestKeys _keys = new TestKeys();

        public static RegistryKey LocalMachine64
        {
            // Each read returns a new handle to the 64-bit view of HKEY_LOCAL_MACHINE.
            get { return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64); }
        }

        /// <summary>
        /// A single writable handle that every test in the collection shares.
        /// </summary>
        public RegistryKey Atd { get; private set; }

        public AtdKeyFixture()
        {
            Atd = _keys.Create(LocalMachine64, @"SOFTWARE\Intel\ATD");
        }

        public void Clear()
        {
            // Removes values only; any subkeys under ATD stay.
            foreach (string name in Atd.GetValueNames())
            {
                Atd.DeleteValue(name);
            }
        }

        public void Dispose()
        {
            _keys.Dispose();
        }
    }

    /// <summary>
    /// Ties AtdKeyFixture to the name used by the Collection attributes, so xUnit makes one fixture
    /// for the whole collection.
    /// </summary>
    [CollectionDefinition("ATD key")]
    public class AtdKeyCollection : ICollectionFixture<AtdKeyFixture>
    {
    }
}
