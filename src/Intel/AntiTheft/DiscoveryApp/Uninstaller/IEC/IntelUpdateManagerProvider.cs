using System;
using System.IO;
using Intel.AntiTheft.DiscoveryApp.Installer.IEC.Properties;

namespace Intel.AntiTheft.DiscoveryApp.Uninstaller.IEC
{
    /// <summary>
    /// Responsible for removing the IUM registration and template files
    /// </summary>
    class IntelUpdateManagerProvider
    {
        /// <summary>
        /// Falls back to the hard-coded folder if the special-folder lookup throws.
        /// </summary>
        public static string IUMFolderPath()
        {
            string programData = @"C:\ProgramData";

            try
            {
                programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
            catch
            {

            }

            return Path.Combine(programData, Settings.Default.IUMFolderName);
        }

        public static string IUMATDRegistrationFolderPath()
        {
            // Despite its name this joins the template file name as the last folder segment, and
            // the registration XML is looked for inside it.
            return Path.Combine(Path.Combine(IUMFolderPath(), Settings.Default.IUMRegistryFolderName), Settings.Default.IUMTemplateFileName);
        }

        public static string IUMATDTemplatesFolderPath()
        {
            return Path.Combine(IUMFolderPath(), Settings.Default.IUMTemplatesFolderName);
        }

        public static void UninstallIUMATDFiles()
        {
            string IUMRegistrationPath = IUMATDRegistrationFolderPath();
            string IUMTemplatesPath = IUMATDTemplatesFolderPath();
            string registrationFileName = Settings.Default.IUMRegistrationFileName;
            string templateFileName = Settings.Default.IUMTemplateFileName;
            // Both file names come from settings without the extension, e.g. "X" becomes "X.xml".
            var registrationFilePath = Path.Combine(IUMRegistrationPath, string.Format("{0}.xml", registrationFileName));
            var templateFilePath = Path.Combine(IUMTemplatesPath, string.Format("{0}.xml", templateFileName));

            try
            {
                // File.Delete does not throw when the file is absent, but throws if the folder
                // itself is missing. The template goes first, so a missing or non-empty
                // registration folder below does not leave it behind.
                File.Delete(templateFilePath);

                File.Delete(registrationFilePath);
                // Directory.Delete without recursion throws if other files remain.
                Directory.Delete(IUMRegistrationPath);

            }
            catch (Exception)
            {
            }
        }
    }
}
