using System;

namespace Intel.AntiTheft.DiscoveryApp.Notifier.IEC
{
    /// <summary>
    /// Decides at each logon whether one of the two notifications is due, queues it with the IEC,
    /// and records its count and date under HKLM\SOFTWARE\Intel\ATD.
    /// </summary>
    class WorkflowManager
    {
        protected static WorkflowManager _sharedInstance = new WorkflowManager();
        public static WorkflowManager SharedInstance
        {
            get
            {
                return _sharedInstance;
            }
        }

        /// <summary>
        /// Makes one pass: at most one notification is queued a run.
        /// </summary>
        public void RunNotificationWorkflow()
        {
            ExternalSettingsManager cSettings = ExternalSettingsManager.SharedInstance;
            RegistryProvider cRegistry = RegistryProvider.SharedInstance;

            if (!cSettings.EnableNotifications())
            {
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, "Notifications are disabled.");
                return;
            }

            // The first boots after installation are only counted.
            int iBoots = cRegistry.ReadBootsSinceInstallationFromRegistry();
            if (iBoots < cSettings.SkipBootCountAfterInstallation())
            {
                cRegistry.WriteBootsSinceInstallationToRegistry(iBoots + 1);
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Skipping boot {0} after installation.", iBoots + 1));
                return;
            }

            // Only a capable machine that is not enrolled yet is notified.
            if (cRegistry.ReadATAvailableFromRegistry() != true || cRegistry.ReadATEnrolledFromRegistry() == true)
            {
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, "The system is not available for enrollment or is already enrolled.");
                return;
            }

            DateTime dtNow = DateTime.Now;
            DateTime? dtNotification1 = cRegistry.ReadNotification1LastNotifyDateTimeFromRegistry();
            if (dtNotification1 == null)
            {
                // Starts notification 1's clock.
                cRegistry.WriteNotification1LastNotifyDateTimeToRegistry(dtNow);
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, "Started the notification clock.");
                return;
            }

            int iNotification1Count = cRegistry.ReadNotification1CountFromRegistry();
            if (IsDue(iNotification1Count, dtNotification1, cSettings.Notification1DaysBeforeFirstNotify(),
                dtNotification1, cSettings.Notification1DaysBeforeRepeat(), cSettings.Notification1MaximumRepeat(), dtNow))
            {
                IECNotificationProvider.SharedInstance.QueueIECNotification(1, cSettings.EnableToastNotifications());
                cRegistry.WriteNotification1CountToRegistry(iNotification1Count + 1);
                cRegistry.WriteNotification1LastNotifyDateTimeToRegistry(dtNow);
                return;
            }

            // Notification 2 follows once notification 1 has been shown all its times.
            if (iNotification1Count >= 1 + cSettings.Notification1MaximumRepeat())
            {
                int iNotification2Count = cRegistry.ReadNotification2CountFromRegistry();
                if (IsDue(iNotification2Count, dtNotification1, cSettings.Notification2DaysBeforeFirstNotify(),
                    cRegistry.ReadNotification2LastNotifyDateTimeFromRegistry(), cSettings.Notification2DaysBeforeRepeat(), cSettings.Notification2MaximumRepeat(), dtNow))
                {
                    IECNotificationProvider.SharedInstance.QueueIECNotification(2, cSettings.EnableToastNotifications());
                    cRegistry.WriteNotification2CountToRegistry(iNotification2Count + 1);
                    cRegistry.WriteNotification2LastNotifyDateTimeToRegistry(dtNow);
                    return;
                }
            }

            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, "No notification is due.");
        }

        /// <summary>
        /// A notification not shown yet is due once its first wait has passed since dtFirstFrom; a
        /// shown one is due again, up to its maximum repeats, once its repeat wait has passed since
        /// dtRepeatFrom, its own last date.
        /// </summary>
        protected bool IsDue(int iCount, DateTime? dtFirstFrom, int iDaysBeforeFirst, DateTime? dtRepeatFrom, int iDaysBeforeRepeat, int iMaximumRepeat, DateTime dtNow)
        {
            if (iCount == 0)
            {
                return dtFirstFrom != null && (dtNow - dtFirstFrom.Value).TotalDays >= iDaysBeforeFirst;
            }

            return iCount <= iMaximumRepeat && dtRepeatFrom != null && (dtNow - dtRepeatFrom.Value).TotalDays >= iDaysBeforeRepeat;
        }
    }
}
