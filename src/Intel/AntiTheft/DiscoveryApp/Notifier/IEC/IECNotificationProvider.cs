using System;
using Microsoft.Win32;

namespace Intel.AntiTheft.DiscoveryApp.Notifier.IEC
{
    /// <summary>
    /// Hands a notification to the IEC by writing its number and whether it is to be shown as a
    /// toast under HKLM\SOFTWARE\Intel\IEC\Detect\AT in the 64-bit registry view, the key the
    /// uninstaller removes. Failures are logged and never thrown to callers.
    /// </summary>
    class IECNotificationProvider
    {
        protected static IECNotificationProvider _sharedInstance = new IECNotificationProvider();
        public static IECNotificationProvider SharedInstance
        {
            get
            {
                return _sharedInstance;
            }
        }

        public void QueueIECNotification(int iNotification, bool bToast)
        {
            try
            {
                RegistryKey rkRegistryRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using (RegistryKey rkDetectAT = rkRegistryRoot.CreateSubKey(@"SOFTWARE\Intel\IEC\Detect\AT"))
                {
                    rkDetectAT.SetValue("Notification", iNotification, RegistryValueKind.DWord);
                    rkDetectAT.SetValue("Toast", bToast ? 1 : 0, RegistryValueKind.DWord);
                }
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Queued IEC notification {0}, toast {1}", iNotification, bToast));
            }
            catch (Exception ex)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
            }
        }
    }
}
