/*
 * Entry point of the notifier. Command-line force arguments queue a notification directly;
 * otherwise the notification workflow runs between start and end log entries, and then the log is
 * saved. The application shuts down in both cases.
 */
using System;
using System.Windows;

namespace Intel.AntiTheft.DiscoveryApp.Notifier.IEC
{
    public partial class App : Application
    {
        void Application_Startup(System.Object sender, StartupEventArgs e)
        {
            // When a force argument was handled, logging and the workflow are skipped entirely, so
            // nothing is written to the log file.
            if (!ProcessCommandLine(e.Args))
            {
                // start logging
                LoggingProvider.SharedInstance.StartLogging();
                // The "u" format gives a sortable UTC timestamp ending in Z.
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.ApplicationStarted, DateTime.UtcNow.ToString("u"));

                WorkflowManager.SharedInstance.RunNotificationWorkflow();

                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.ApplicationEnded, DateTime.UtcNow.ToString("u"));
                LoggingProvider.SharedInstance.EndLogging();
            }

            Application.Current.Shutdown();
        }

        bool ProcessCommandLine(string[] args)
        {
            bool bCommandLineSetting = false;
            foreach (string strArg in args)
            {
                // Matching ignores case and surrounding spaces, so " FORCE=1" counts; each
                // matching argument queues once, so a repeated argument queues repeatedly.
                if (strArg.ToLower().Trim() == "force=1")
                {
                    // notification 1
                    IECNotificationProvider.SharedInstance.QueueIECNotification(1, false);
                    bCommandLineSetting = true;
                }
                if (strArg.ToLower().Trim() == "force=2")
                {
                    // notification 2
                    IECNotificationProvider.SharedInstance.QueueIECNotification(2, false);
                    bCommandLineSetting = true;
                }
            }

            return bCommandLineSetting;
        }
    }
}
