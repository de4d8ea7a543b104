/*
 * Drives the notification workflow through the values it keeps under the ATD registry key, and
 * checks what it queues under the Detect\AT key. The constructor empties the shared ATD key,
 * creates Detect\AT if it is missing and installs these settings: skip 2 boots, notification 1
 * after 5 days with no repeats, and notification 2 after 10 days, repeating every 30. Each test
 * seeds the boot count, availability, enrollment and notification 1 history, then runs
 * RunNotificationWorkflow once or more and reads counters and timestamps back.
 */
using System;
using Intel.AntiTheft.DiscoveryApp.Notifier.IEC;
using Microsoft.Win32;
using Xunit;

namespace SeltaTec.Tests
{
    /// <summary>
    /// Sets the notifier settings manager's protected cached document directly, so the workflow
    /// reads these pairs instead of a file until the next Use call.
    /// </summary>
    class NotifierSettings : ExternalSettingsManager
    {
        public static void Use(params string[] nameValuePairs)
        {
            // Arguments alternate name and value, so the count must be even.
            Use(ConfigSettings.Document(nameValuePairs));
        }

        public static void Use(System.Xml.XmlDocument document)
        {
            _xmlDocumentExternalConfig = document;
        }
    }

    [Collection("ATD key")]
    public class NotificationWorkflowTests : IDisposable
    {
        readonly AtdKeyFixture _atd;
        readonly TestKeys _keys = new TestKeys();

        /// <summary>Opened afresh at each read, so that it sees what another handle wrote.</summary>
        RegistryKey _detectAT
        {
            get { return AtdKeyFixture.LocalMachine64.OpenSubKey(@"SOFTWARE\Intel\IEC\Detect\AT", true); }
        }

        public NotificationWorkflowTests(AtdKeyFixture atd)
        {
            // Clearing every value first keeps counters or dates written by an earlier test in the
            // collection out of this one.
            _atd = atd;
            _atd.Clear();
            // Only the part of the path that did not exist yet is recorded, so Dispose removes
            // just what this test made.
            _keys.Create(AtdKeyFixture.LocalMachine64, @"SOFTWARE\Intel\IEC\Detect\AT");
            NotifierSettings.Use("EnableNotifications", "true", "SkipBootCountAfterInstallation", "2",
                "Notification1DaysBeforeFirstNotify", "5", "Notification1MaximumRepeat", "0",
                "Notification2DaysBeforeFirstNotify", "10", "Notification2DaysBeforeRepeat", "30");
        }

        public void Dispose()
        {
            _keys.Dispose();
        }

        /// <summary>
        /// Writes the three DWORDs the workflow consults before notifying, used here as 1 or 0
        /// flags.
        /// </summary>
        void Machine(int boots, int available, int enrolled)
        {
            _atd.Atd.SetValue("BootsSinceInstallation", boots, RegistryValueKind.DWord);
            _atd.Atd.SetValue("ATAvailable", available, RegistryValueKind.DWord);
            _atd.Atd.SetValue("ATEnrolled", enrolled, RegistryValueKind.DWord);
        }

        void Notification1(int count, int daysAgo)
        {
            _atd.Atd.SetValue("Notification1Count", count, RegistryValueKind.DWord);
            // The date is stored as a string from ToString in the current culture, and the tests
            // parse it back with DateTime.Parse in the same culture; daysAgo ages the last
            // notification by that many days.
            _atd.Atd.SetValue("Notification1LastNotifyDateTime", DateTime.Now.AddDays(-daysAgo).ToString());
        }

        [Fact]
        public void TheBootSkipCountsUpAndStops()
        {
            // With one boot recorded and a skip of 2, a single run raises the count to 2 and
            // starts no notification clock.
            Machine(1, 1, 0);

            WorkflowManager.SharedInstance.RunNotificationWorkflow();

            Assert.Equal(2, _atd.Atd.GetValue("BootsSinceInstallation"));
            Assert.Null(_atd.Atd.GetValue("Notification1LastNotifyDateTime"));
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 1)]
        public void AMachineNotAvailableOrEnrolledGetsNothing(int available, int enrolled)
        {
            // Two boots is past the skip, and 6 days exceed notification 1's 5-day wait, so only
            // the flags keep the count at 0: (0,0) means not available, (1,1) means already
            // enrolled.
            Machine(2, available, enrolled);
            Notification1(0, 6);

            WorkflowManager.SharedInstance.RunNotificationWorkflow();

            Assert.Equal(0, _atd.Atd.GetValue("Notification1Count"));
            Assert.Null(_detectAT.GetValue("Notification"));
        }

        [Fact]
        public void TheFirstRunPastTheSkipStartsTheClockAndQueuesNothing()
        {
            // No Notification1LastNotifyDateTime exists yet, so this run records now as the start
            // of the 5-day wait instead of queuing anything.
            Machine(2, 1, 0);

            WorkflowManager.SharedInstance.RunNotificationWorkflow();

            // The one-minute margin covers the run's own time and the string round trip, which
            // drops fractions of a second.
            Assert.True((DateTime.Now - DateTime.Parse((string)_atd.Atd.GetValue("Notification1LastNotifyDateTime"))).TotalMinutes < 1);
            Assert.Null(_atd.Atd.GetValue("Notification1Count"));
            Assert.Null(_detectAT.GetValue("Notification"));
        }

        [Fact]
        public void Notification1IsQueuedOnceItsDaysHavePassed()
        {
            Machine(2, 1, 0);
            // Four days is under the 5-day wait, so nothing is queued; five days on the second run
            // meets it.
            Notification1(0, 4);
            WorkflowManager.SharedInstance.RunNotificationWorkflow();
            Assert.Null(_detectAT.GetValue("Notification"));

            Notification1(0, 5);
            WorkflowManager.SharedInstance.RunNotificationWorkflow();

            // Notification 1 is queued as value 1 with Toast 0; its count rises to 1 and its
            // last-notify time resets to now.
            Assert.Equal(1, _detectAT.GetValue("Notification"));
            Assert.Equal(0, _detectAT.GetValue("Toast"));
            Assert.Equal(1, _atd.Atd.GetValue("Notification1Count"));
            Assert.True((DateTime.Now - DateTime.Parse((string)_atd.Atd.GetValue("Notification1LastNotifyDateTime"))).TotalMinutes < 1);
            Assert.Null(_atd.Atd.GetValue("Notification2Count"));
        }

        [Fact]
        public void WithNoRepeatsLeftNotification2FollowsAfterItsDaysOnceARun()
        {
            Machine(2, 1, 0);
            // A count of 1 with a maximum repeat of 0 means notification 1 is spent; 9 days is
            // under notification 2's 10-day wait, and 10 meets it.
            Notification1(1, 9);
            WorkflowManager.SharedInstance.RunNotificationWorkflow();
            Assert.Null(_detectAT.GetValue("Notification"));

            Notification1(1, 10);
            WorkflowManager.SharedInstance.RunNotificationWorkflow();

            Assert.Equal(2, _detectAT.GetValue("Notification"));
            Assert.Equal(1, _atd.Atd.GetValue("Notification1Count"));
            Assert.Equal(1, _atd.Atd.GetValue("Notification2Count"));

            // Removing the queued value lets the next run queue again if it would, but the 30-day
            // repeat has not passed, so nothing appears and the count stays at 1.
            _detectAT.DeleteValue("Notification");
            WorkflowManager.SharedInstance.RunNotificationWorkflow();
            Assert.Null(_detectAT.GetValue("Notification"));
            Assert.Equal(1, _atd.Atd.GetValue("Notification2Count"));
        }
    }
}
