using System;
using System.Windows;
using Intel.AntiTheft.DiscoveryApp.Uninstaller.IEC;

namespace Intel.AntiTheft.DiscoveryApp.Uninstaller.IEC
{
    public partial class App : Application
    {

        /// <summary>
        /// Runs without a window; every failure is swallowed and the app always exits.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {

                //now delete all registry settings
                RegistryProvider.UninstallRegistrySettings();

                //delete the IUMATD files: registration and template
                IntelUpdateManagerProvider.UninstallIUMATDFiles();

            }
            catch (Exception)
            {
            }

            // Reached on success or failure, so the process never stays running.
            Application.Current.Shutdown();
        }
    }
}
