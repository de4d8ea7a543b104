/*
 * Starts a sibling executable with elevated rights and then exits, so the launcher itself never
 * shows a window.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace Intel.AntiTheft.DiscoveryApp.Launcher.IEC
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // The target path is this assembly's CodeBase with "IECLauncher.exe" replaced; if
                // that name is absent, Replace leaves the path unchanged.
                ProcessStartInfo processInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().CodeBase.Replace("IECLauncher.exe", ".exe"));
                // Verb is only honoured through the shell, so this must be true.
                processInfo.UseShellExecute = true;
                // "runas" asks Windows to elevate, raising the UAC prompt.
                processInfo.Verb = "runas";
                Process.Start(processInfo);
            }
            catch (Exception) { }

            // Runs whether or not the start succeeded, since any exception is discarded above.
            Application.Current.Shutdown();
        }
    }
}
