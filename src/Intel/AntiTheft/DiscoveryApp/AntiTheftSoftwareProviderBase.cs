using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;

namespace Intel.AntiTheft.DiscoveryApp
{
    /// <summary>
    /// Provides a base object model for the software provider, making it more applicable for reuse
    /// </summary>
    abstract class AntiTheftSoftwareProviderBase
    {
        #region "Properties"

        /// <summary>
        /// Stores the log entry type used when logging entries with the logging provider
        /// </summary>
        public LogEntryType LogEntryType { get; set; }




        /// <summary>
        /// Stores the matched software profile
        /// </summary>
        public ISVATSoftwareProfile MatchedProfile { get; set; }

        /// <summary>
        /// Provides the installation profile for trial
        /// </summary>
        public ISVATSoftwareProfile TrialProfile { get; set; }

        /// <summary>
        /// Stores the profile to be used in the case of a fallback
        /// </summary>
        public ISVATSoftwareProfile FallbackManagerProfile { get; set; }

        /// <summary>
        /// Stores the default host used for building URI
        /// </summary>
        public string DefaultHost { get; set; }


        #endregion

        #region "Methods"

        /// <summary>
        /// Attempts to find executables based on software profiles 
        /// </summary>
        /// <param name="bATEnrolled">True indicates AT is already enrolled</param>
        /// <param name="bBIOSEnrolled">True indicates the BIOS is ATEnrolled</param>
        /// <param name="bBIOSMatches">True indicates the BIOS matches this software provider</param>
        /// <returns>The number of installed applications found</returns>
        public int FindATServiceSoftware(bool bATEnrolled, bool bBIOSEnrolled, bool bBIOSMatches)
        {
            // Default single installation is 0
            int iFoundInstallsCount = 0;

            // Based, on AT enrollment status, this method can perform specific filtering
            if (bATEnrolled)
            {
                // If BIOS is enrolled, but this provider does not match, we cannot direct the user to install
                if (bBIOSEnrolled && bBIOSMatches == false)
                {
                    // Return 0 indicating no friendly installations
                    return 0;
                }
            }

            // Enumerate through the software profiles for matches
            foreach (ISVATSoftwareProfile softwareProfile in _cSoftwareProfiles)
            {
                // Check for a match
                if (softwareProfile.FindATServiceSoftware())
                {
                    // Log that we have a match
                    LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Matched profile: {0}", softwareProfile.Description));

                    // Increment the count
                    iFoundInstallsCount = 1;

                    // If we don't already have a profile matched, use this one
                    if (MatchedProfile == null)
                    {
                        // The first match in list order wins, unless a later match has the type
                        // preferred for the current enrollment state.
                        LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Matched profile was null, so selecting: {0}", softwareProfile.Description));

                        // MatchedProfile is only ever replaced here, never cleared, so a profile
                        // kept from an earlier call is the starting point. The early return above
                        // leaves it untouched.
                        MatchedProfile = softwareProfile;
                    }
                    else if (bATEnrolled == false)
                    {
                        // We have a match already... make sure to replace installers if we have managers since we should be trying to install
                        if (MatchedProfile.SoftwareType == ISVATSoftwareProfileType.Manager &&
                            softwareProfile.SoftwareType == ISVATSoftwareProfileType.Installer)
                        {
                            // When not enrolled, an installer replaces a manager, but a later
                            // installer never replaces an earlier one.
                            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Matched an installer, so replacing manager: {0}", softwareProfile.Description));

                            MatchedProfile = softwareProfile;
                        }

                    }
                    else
                    {
                        // We're enrolled so prefer managers
                        if (MatchedProfile.SoftwareType == ISVATSoftwareProfileType.Installer &&
                            softwareProfile.SoftwareType == ISVATSoftwareProfileType.Manager)
                        {
                            // When enrolled, a manager replaces an installer, but a later manager
                            // never replaces an earlier one.
                            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Matched a manager, so replacing installer: {0}", softwareProfile.Description));
                            MatchedProfile = softwareProfile;
                        }
                    }
                }
            }

            // Perform another check - fallback to default management profile if the system is marked as enrolled
            // in the BIOS and if theres a BIOS match, and no managed software was found via the profile system
            if (bATEnrolled)
            {
                // The fallback needs all three conditions and no match at all. Example: enrolled,
                // BIOS enrolled and matching, zero profiles found gives the fallback web manager
                // and a count of 1. Any match, even an installer, blocks it.
                if (bBIOSEnrolled)
                {
                    if (bBIOSMatches && iFoundInstallsCount == 0)
                    {
                        // FallbackManagerProfile must be set before this path runs, because its
                        // Description is read here.
                        LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Falling back to default manager proflie: {0}.", FallbackManagerProfile.Description));

                        // Update matched profile
                        MatchedProfile = FallbackManagerProfile;

                        // Indicate there are installations to manage
                        iFoundInstallsCount = 1;
                    }
                }
            }

            // Log results            
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType, String.Format("Found {0} matches.", iFoundInstallsCount.ToString()));

            // Return count
            return iFoundInstallsCount;
        }

        /// <summary>
        /// Checks the result of the software discovery to determine if found software was detected
        /// </summary>
        /// <returns></returns>
        public bool FoundATServiceSoftware()
        {
            // Also true when the profile came from the fallback or from an earlier call.
            return (MatchedProfile != null);
        }

        /// <summary>
        /// Wrapper for downloading and installing the AT software based on the software profile type
        /// </summary>
        /// <param name="bw">This background worker should be passed from the background worker thread.  This
        /// will report progress to the UI, and allow cancellation (not currently supported)</param>
        /// <param name="results">This parameter contains the results of the discovery process</param>
        public void InstallATServiceSoftware(BackgroundWorker bw, ActivateATServiceWorkflowResult results)
        {

            // First, check for a matched software
            if (MatchedProfile != null)
            {
                // Matched software found, so see what type of profile has been set and launch installation
                switch (MatchedProfile.SoftwareExecutionType)
                {
                    // DirectExe blocks until the process exits and never polls. Cancelled stays
                    // false, so completion always runs the activation check.
                    case ISVATSoftwareProfileExecutionType.DirectExe:
                        // The matched software can be launched directly
                        InstallATServiceSoftwareDirectExe(bw, results);
                        break;
                    // These return as soon as the process starts, then poll until enrolled,
                    // cancelled or timed out.
                    case ISVATSoftwareProfileExecutionType.LauncherExe:
                    case ISVATSoftwareProfileExecutionType.SymbolicLink:
                        // The matched software will launch and should be watched until the bg worker thread is cancelled
                        InstallATServiceSoftwareLauncherExe(bw, results);
                        break;
                    case ISVATSoftwareProfileExecutionType.WebLink:
                        // The matched software will launch in the users browser
                        InstallATServiceSoftwareWebLink(bw, results);
                        break;
                    // Handled exactly like WebLink here.
                    case ISVATSoftwareProfileExecutionType.WebLinkLocalVerify:
                        // The matched software also launches in the users browser
                        InstallATServiceSoftwareWebLink(bw, results);
                        break;
                    // An unknown type leaves results unchanged, so Error stays false.
                    default:
                        LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Error, "Unknown software profile type.");
                        break;
                }
            }
            else
            {
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Error, string.Format("Installation requested but no matched software or wrong type was found."));
            }
        }

        /// <summary>
        /// Does the management work of the management profile
        /// </summary>
        /// <returns></returns>
        public bool ManageATService()
        {
            // Check for a matched software of the right type
            if (MatchedProfile != null && MatchedProfile.SoftwareType == ISVATSoftwareProfileType.Manager)
            {
                // Only Manager profiles get this far; installers fall to the else branch and
                // return false.
                switch (MatchedProfile.SoftwareExecutionType)
                {
                    // These manager types return false, because no management action is taken.
                    case ISVATSoftwareProfileExecutionType.DirectExe:
                    case ISVATSoftwareProfileExecutionType.LauncherExe:
                        // Launcher based managers have no management action
                        break;
                    case ISVATSoftwareProfileExecutionType.SymbolicLink:
                        // Shell link is default operation for IATS 2.0+
                        // Return result
                        return ManageATServiceSymbolicLink();
                    case ISVATSoftwareProfileExecutionType.WebLink:
                    case ISVATSoftwareProfileExecutionType.WebLinkLocalVerify:
                        // Returns true once the browser request is issued; the outcome of opening
                        // the page is not checked here.
                        WorkflowManager.SharedInstance.OpenUriInBrowser(MatchedProfile.Uri);
                        return true;
                    default:
                        LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Error, "Unknown software profile type.");
                        break;
                }
            }
            else
            {
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Error, "Management requested but no matched software or wrong type was found.");
            }

            // If we make it here, return result
            return false;
        }

        /// <summary>
        /// Performs the work to install the AT software when its a direct EXE
        /// </summary>
        /// <param name="bw">This BG worker is passed from the DoWork method and allows progress reporting, as well as cancellation by the UI thread</param>
        /// <param name="results">This parameter holds the results of our discovery and allows communication via the threads</param>
        protected void InstallATServiceSoftwareDirectExe(BackgroundWorker bw, ActivateATServiceWorkflowResult results)
        {
            // Log that we're starting installation
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType, string.Format("Starting installer {0} in {1}", MatchedProfile.SoftwareFileName, MatchedProfile.SoftwarePath));

            // Start installation process
            try
            {
                // Create a process from this profile
                using (Process p = MatchedProfile.InitializeProcessFromProfile())
                {
                    // Verify process was initialized
                    if (p != null)
                    {
                        // Start process
                        p.Start();

                        // Wait for exit
                        p.WaitForExit();
                    }
                    else
                    {
                        // Thrown so that the catch below logs the failure and sets Error through a
                        // single path.
                        throw new Exception("InitializeProcessFromProfile return null.");
                    }
                }
            }
            catch (Exception ex)
            {

                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);

                // Set results
                results.Error = true;
                return;
            }


        }

        /// <summary>
        /// Performs the work to install the AT software when its a launcher EXE
        /// </summary>
        /// <param name="bw">This BG worker is passed from the DoWork method and allows progress reporting, as well as cancellation by the UI thread</param>
        /// <param name="results">This parameter holds the results of our discovery and allows communication via the threads</param>
        protected void InstallATServiceSoftwareLauncherExe(BackgroundWorker bw, ActivateATServiceWorkflowResult results)
        {
            // Log that we're starting installation
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType, string.Format("Starting installer {0} in {1}", MatchedProfile.SoftwareFileName, MatchedProfile.SoftwarePath));

            // Start installation process
            try
            {
                // Create process
                using (Process p = MatchedProfile.InitializeProcessFromProfile())
                {
                    // Verify process initialized
                    if (p != null)
                    {
                        // Start process
                        p.Start();
                    }
                    else
                    {
                        throw new Exception("InitializeProcessFromProfile return null.");
                    }
                }
            }
            catch (Exception ex)
            {

                // Polling still runs after a failed launch, and Error stays true.
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);

                // Set results
                results.Error = true;
            }

            // Wait for configurable amount of time
            WaitForActivationOrCancellation(bw, results);
        }

        /// <summary>
        /// Performs the work to install the AT software when its via web link
        /// </summary>
        /// <param name="bw">This BG worker is passed from the DoWork method and allows progress reporting, as well as cancellation by the UI thread</param>
        /// <param name="results">This parameter holds the results of our discovery and allows communication via the threads</param>
        protected void InstallATServiceSoftwareWebLink(BackgroundWorker bw, ActivateATServiceWorkflowResult results)
        {
            // Log that we're starting installation
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType, string.Format("Launching web installer {0}", MatchedProfile.Uri));

            // Launch URL - uses marshalling to UI thread and web based launching as done in notification window link
            WorkflowManager.SharedInstance.OpenUriInBrowser(MatchedProfile.Uri);

            // Wait for configurable amount of time
            WaitForActivationOrCancellation(bw, results);
        }

        /// <summary>
        /// Provides the wait for activation or cancellation logic
        /// </summary>
        /// <param name="results"></param>
        protected void WaitForActivationOrCancellation(BackgroundWorker bw, ActivateATServiceWorkflowResult results)
        {
            // Wait for configurable amount of time
            int iCheckingForActivationInterval = Properties.Settings.Default.ActivationCheckIntervalSeconds;
            // Both settings are in seconds, and the loop ticks once per second. Interval 5 with
            // timeout 60 checks at seconds 5, 10 … 60 and ends after second 61. An interval of 0
            // throws DivideByZeroException at the modulo below.
            int iCheckingForActivationTimeout = Properties.Settings.Default.ActivationCheckTimeoutSeconds;
            int iTimeElapsed = 0;
            bool bATEnrolled = false;
            bool bATCapable = false;
            // The loop ends on timeout, enrollment or cancellation. Cancelled is set only for the
            // last of these.
            while (iTimeElapsed <= iCheckingForActivationTimeout &&
                bATEnrolled == false &&
                bw.CancellationPending == false)
            {
                // Increment time waited and sleep
                System.Threading.Thread.Sleep(1000);
                // Sleeping before the first check gives the launched software time to start.
                // Cancellation is noticed up to one second late.
                iTimeElapsed++;

                // Check for cancellation
                if (bw.CancellationPending)
                {
                    // CancellationPending stays set, so the loop condition ends the wait after
                    // this pass.
                    LoggingProvider.SharedInstance.AddLogEntry(LogEntryType, string.Format("Enrollment cancelled"));

                    // If we're cancelling out, set the reset detect flag
                    results.Cancelled = true;
                }
                else
                {
                    // Check for enrollment
                    if ((iTimeElapsed % iCheckingForActivationInterval) == 0)
                    {
                        // The return value is ignored; only bATEnrolled ends the loop early.
                        SystemCheckWorkflow.SharedInstance.CheckATEnrollment(out bATEnrolled, out bATCapable);
                        LoggingProvider.SharedInstance.AddLogEntry(LogEntryType, string.Format("Waiting for enrollment or timeout {0}, {1}", iTimeElapsed, bATEnrolled));
                    }
                }
            }
        }

        /// <summary>
        /// Wrapper method for managing a symbolic link and returning result of launching link
        /// </summary>
        /// <returns></returns>
        protected bool ManageATServiceSymbolicLink()
        {
            // Check for null matched software
            if (MatchedProfile != null)
            {
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType, string.Format("Starting manager '{0}' in '{1}'", MatchedProfile.SoftwareFileName, MatchedProfile.SoftwarePath));

                // If InitializeProcessFromProfile returns null, p.StartInfo throws inside the try
                // below. The error view is then shown and false is returned.
                using (Process p = MatchedProfile.InitializeProcessFromProfile())
                {
                    try
                    {
                        // Launch symbolic link
                        System.IO.Directory.SetCurrentDirectory(p.StartInfo.WorkingDirectory);
                        // SetCurrentDirectory changes the working directory for the whole process,
                        // and it stays changed after this method returns.
                        p.Start();
                    }
                    catch (Exception ex)
                    {
                        // Log exception
                        LoggingProvider.SharedInstance.AddErrorLogEntry(ex);

                        // Show error page
                        (Application.Current.MainWindow as MainWindow).ShowErrorView();

                        // Return result
                        return false;
                    }

                    // Return result
                    return true;
                }
            }
            else
            {
                // Return result
                return false;
            }
        }
        #endregion

        #region "Private Fields"

        /// <summary>
        /// Stores the software profiles defined for this software provider
        /// </summary>
        protected List<ISVATSoftwareProfile> _cSoftwareProfiles = new List<ISVATSoftwareProfile>();


        #endregion
    }
}
