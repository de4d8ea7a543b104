/*
 * Runs the startup system check on a background thread and then picks which window view to show.
 * DoSystemCheckWork logs a hashed processor ID, loads the check library and reads capability,
 * enrolment and tablet status. If the machine is capable, it asks four providers to search for
 * software and adds their matches into a private result object. SystemCheckWorkCompleted turns
 * that result into one outcome: error, not capable, already enrolled, auto-start or software
 * selection, trial, tablet, or no service. CheckATEnrollment repeats only the hardware query, and
 * both checks write capability and enrolment to the registry.
 */
using System;
using System.ComponentModel;
using System.Deployment.Application;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Intel.AntiTheft.DiscoveryApp.Properties;

namespace Intel.AntiTheft.DiscoveryApp
{
    class SystemCheckWorkflow
    {
        protected static SystemCheckWorkflow _sharedInstance = new SystemCheckWorkflow();
        /// <summary>
        /// A new worker replaces this one on each call to RunSystemCheckWorkflowAsync, and the
        /// previous worker is not cancelled.
        /// </summary>
        protected BackgroundWorker _bgWorker;
        /// <summary>
        /// This is copied from the result only after a successful check, so it stays 0 until then
        /// and after any failed check.
        /// </summary>
        public int ATSoftwareFoundCount = 0;
        
        public static SystemCheckWorkflow SharedInstance
        {
            get { return _sharedInstance; }
        }

        /// <summary>
        /// Returns at once; results arrive only through SystemCheckWorkCompleted.
        /// </summary>
        public void RunSystemCheckWorkflowAsync()
        {
            _bgWorker = new BackgroundWorker();
            _bgWorker.WorkerReportsProgress = false;
            _bgWorker.DoWork += new DoWorkEventHandler(DoSystemCheckWork);
            _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SystemCheckWorkCompleted);
            _bgWorker.RunWorkerAsync();
        }

        void DoSystemCheckWork(object sender, DoWorkEventArgs e)
        {
            SystemCheckWorkflowResult cResult = new SystemCheckWorkflowResult();
            // The result is assigned before any work, so every early return still hands the
            // completion handler an object with Error set.
            e.Result = cResult;

            // Only the Base64 SHA-256 hash of the processor ID is logged. Any exception thrown in
            // this method reaches the completion handler as e.Error.
            string strProcessorId = WMIProvider.SharedInstance.QueryPropertyValue("Win32_Processor", "ProcessorId").ToString();
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.UniqueID, CryptoProvider.SharedInstance.SHA256HashAsBase64String(strProcessorId));

            // DLL exists? (mimics DLL installation check)
            if( !IntelCheckTDTProvider.SharedInstance.LoadCheckTDTLibrary() )
            {
                // No later query can run without the library, so the worker stops here with Error
                // set.
                cResult.Error = true;
                return;
            }

            // Print dll version number to log
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.CheckTDTVersion, IntelCheckTDTProvider.SharedInstance.GetCheckTDTVersion());

            // Read TDT initial information
            if( !CheckInitialATStatus( out cResult.ATCapable, out cResult.ATEnrolled, out cResult.IsTablet) )
            {
                cResult.Error = true;
                return;
            }

            // Check for AT service / software
            if ( cResult.ATCapable )
            {
                // The count stays 0 for a machine that is not capable, because the whole search
                // block is skipped.
                int iAvailableAntiTheftSoftwareCount = 0;
                WorkflowManager.DiscoveryService cPreferredService = WorkflowManager.DiscoveryService.None;

				// The ISV lookup runs only for enrolled machines; otherwise cPreferredService
				// stays None.
				if( cResult.ATEnrolled )
				{
					try
					{
						uint u32_ISVID;
						if( IntelCheckTDTProvider.SharedInstance.GetTDTISV( out u32_ISVID ) )
						{
							LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("GetTDTISV returned {0}.",u32_ISVID.ToString()));
							// Maps the returned ID to a preferred service, and two different IDs
							// map to the same service. An ID not listed leaves None, so the second
							// argument to every search below is false.
							switch( u32_ISVID )
							{
								case 5000:
									cPreferredService = WorkflowManager.DiscoveryService.McAfee;
									break;
								case 13100:
									cPreferredService = WorkflowManager.DiscoveryService.Intel;
									break;
								case 13200:
									cPreferredService = WorkflowManager.DiscoveryService.McAfee;
									break;
								case 2000:
									cPreferredService = WorkflowManager.DiscoveryService.Absolute;
									break;
								case 15000:
									cPreferredService = WorkflowManager.DiscoveryService.Norton;
									break;
							}
						} else
						{
							LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Error, string.Format("Unable to check TDTISVID") );
						}
					} catch( Exception ex )
					{
						// Catching here means a failed ISV query does not fail the check; the
						// searches still run with no preference.
						LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
					}
				}

				// Each search gets the enrolment flag, whether any preference exists, and whether
				// it is the preferred provider. This first provider counts as preferred for either
				// of two services. iMatches is kept separate because the third search depends on
				// it.
				int iMatches = IntelAntiTheftSoftwareProvider.SharedInstance.FindATServiceSoftware(cResult.ATEnrolled, (cPreferredService!=WorkflowManager.DiscoveryService.None), (cPreferredService==WorkflowManager.DiscoveryService.Intel || cPreferredService==WorkflowManager.DiscoveryService.McAfee));
				iAvailableAntiTheftSoftwareCount += iMatches;

                iAvailableAntiTheftSoftwareCount += AbsoluteAntiTheftSoftwareProvider.SharedInstance.FindATServiceSoftware(cResult.ATEnrolled, (cPreferredService!=WorkflowManager.DiscoveryService.None), (cPreferredService==WorkflowManager.DiscoveryService.Absolute));

                // This provider is flagged preferred only when the first search found nothing. If
                // the ID maps to the service shared with the first search and that search returns
                // 2, this flag is false; if it returns 0, the flag is true.
                iAvailableAntiTheftSoftwareCount += McAfeeAntiTheftSoftwareProvider.SharedInstance.FindATServiceSoftware(cResult.ATEnrolled, (cPreferredService!=WorkflowManager.DiscoveryService.None), (cPreferredService==WorkflowManager.DiscoveryService.McAfee && iMatches==0));
                
                iAvailableAntiTheftSoftwareCount += NortonAntiTheftSoftwareProvider.SharedInstance.FindATServiceSoftware(cResult.ATEnrolled, (cPreferredService!=WorkflowManager.DiscoveryService.None), (cPreferredService==WorkflowManager.DiscoveryService.Norton));
                
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Found {0} matching profiles.", iAvailableAntiTheftSoftwareCount.ToString()));
                
                // This total over the four searches decides, in the completion handler, between
                // the selection view and auto-start when it is exactly 1.
                cResult.ATSoftwareFoundCount = iAvailableAntiTheftSoftwareCount;
            }

            // Both capable and non-capable machines reach this line: "not capable" is a normal
            // result, not an error.
            cResult.Error = false;
        }

        void SystemCheckWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception from DoSystemCheckWork arrives here. With Error set, reading e.Result
            // would throw, so this test comes first.
            if (e.Error != null)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry( e.Error );
                WorkflowManager.SharedInstance.ApplicationError();
                return;
            }

            SystemCheckWorkflowResult cResult = e.Result as SystemCheckWorkflowResult;
            // This covers both a failed library load and a failed status query.
            if( cResult==null || cResult.Error )
            {
                WorkflowManager.SharedInstance.ApplicationError();
                return;
            }

            ATSoftwareFoundCount = cResult.ATSoftwareFoundCount;

            // Capability is tested before enrolment, so a machine reported as enrolled but not
            // capable gets the not-capable view.
            if( !cResult.ATCapable )
            {
                ((MainWindow)Application.Current.MainWindow).ShowNotATCapableView();
                return;
            }

            if( cResult.ATEnrolled )
            {
				// Automatic management needs both the setting and permission. If ManageService
				// returns false, nothing else is shown from this branch.
				if( ExternalSettingsManager.SharedInstance.AutoStartSingleISV() && WorkflowManager.SharedInstance.AllowServiceManagement() )
				{
					if( WorkflowManager.SharedInstance.ManageService() )
					{
						// AutoClosing is set before Shutdown is called, so it is already true
						// while the shutdown runs.
						WorkflowManager.SharedInstance.AutoClosing = true;
						Application.Current.Shutdown();
					}
					
				} else
				{
					((MainWindow)Application.Current.MainWindow).ShowAlreadyEnrolledView();
				}
				
                return;
            } 

            if( cResult.ATSoftwareFoundCount > 0 )
            {
				// Auto-start needs exactly one match in total. The providers are then tried in a
				// fixed order, and the first to report a find has its button handler called as if
				// clicked.
				if( ExternalSettingsManager.SharedInstance.AutoStartSingleISV() && cResult.ATSoftwareFoundCount==1 )
				{
					if( IntelAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware() )
					{
						LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, "Autostarting Intel installer");
						((MainWindow)Application.Current.MainWindow).IntelATButton_Click(this, new RoutedEventArgs());
					} else if( AbsoluteAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware() )
					{
						LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, "Autostarting Absolute installer");
						((MainWindow)Application.Current.MainWindow).AbsoluteButton_Click(this, new RoutedEventArgs());
					} else if( McAfeeAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware() )
					{
						LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, "Autostarting McAfee installer");
						((MainWindow)Application.Current.MainWindow).McAfeeButton_Click(this, new RoutedEventArgs());
					} else if( NortonAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware() )
					{
						LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, "Autostarting Norton installer");
						((MainWindow)Application.Current.MainWindow).NortonButton_Click(this, new RoutedEventArgs());
					}
				} else
				{
					((MainWindow)Application.Current.MainWindow).ShowSoftwareSelectionView();
				}
                return;
            }

			// When no software was found, the trial offer takes priority over the tablet and
			// no-service views.
			if( ExternalSettingsManager.SharedInstance.OfferIATSTrial() )
			{
				((MainWindow)Application.Current.MainWindow).ShowIntelATTrialView();
				return;
			}

			if (cResult.IsTablet)
			{
				((MainWindow)Application.Current.MainWindow).ShowTabletSelectServiceView();
				return;
			}
            
            ((MainWindow)Application.Current.MainWindow).ShowNoATServiceView();

			// Registry settings are removed only on the no-service path, and only for an installed
			// copy.
			if( ExternalSettingsManager.SharedInstance.ApplicationIsInstalled() )
			{
				RegistryProvider.SharedInstance.UninstallRegistrySettings();
			}
        }

        /// <summary>
        /// Sets the three flags from the check library, starting from false. They stay false if the
        /// availability query fails, which the return value reports. The hardware manufacturer,
        /// model and processor are logged first in every case.
        /// </summary>
        protected bool CheckInitialATStatus( out bool bATCapable, out bool bATEnrolled, out bool bTablet )
        {
            bATCapable = false;
            bATEnrolled = false;
            bTablet = false;
            
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.HardwareManufacturer, WMIProvider.SharedInstance.QueryPropertyValue("Win32_ComputerSystem", "Manufacturer").ToString());
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.HardwareModel, WMIProvider.SharedInstance.QueryPropertyValue("Win32_ComputerSystem", "Model").ToString());
            string strProcessorDescription = WMIProvider.SharedInstance.QueryPropertyValue("Win32_Processor","Description").ToString();
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.HardwareProcessor, strProcessorDescription);

            int iQueryResult;
            IntelCheckTDTProvider.TDT_CLIENT_VERSION wTDTClientVersion;
            IntelCheckTDTProvider._FW_VERSION wTDTBaseFWVersion;
            bool bResultAttained = IntelCheckTDTProvider.SharedInstance.CheckTDTAvailability(out iQueryResult, out wTDTClientVersion, out wTDTBaseFWVersion);
            if( bResultAttained )
            {
                IntelCheckTDTProvider.SharedInstance.ParseTDTAvailability( iQueryResult, wTDTClientVersion, out bATCapable, out bATEnrolled, out bTablet );
            }

			if( !bTablet )
			{
				// A processor description containing this text marks the machine as a tablet even
				// when the library did not. Both sides are lower-cased, so the match ignores case.
				bTablet = bTablet || (strProcessorDescription.ToLower().IndexOf("x64 Family 6 Model 55".ToLower())!=-1);
			}
					
            // The registry and log are written even when the query failed, in which case they
            // record false.
            RegistryProvider.SharedInstance.WriteATAvailableToRegistry(bATCapable);
            RegistryProvider.SharedInstance.WriteATEnrolledToRegistry(bATEnrolled);
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.ATCapable, bATCapable.ToString());
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.ATAlreadyEnrolled, bATEnrolled.ToString());
            // If the query failed, this logs whatever CheckTDTAvailability left in the out
            // parameter.
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.ATVersion, wTDTClientVersion.ToString());
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Tablet: {0}", bTablet.ToString() ));
            return bResultAttained;
        }

        /// <summary>
        /// Runs the same availability query as CheckInitialATStatus but skips the logging and the
        /// description-based tablet test. The tablet flag is thrown away, while the registry gets
        /// the fresh values.
        /// </summary>
        public bool CheckATEnrollment( out bool bATEnrolled, out bool bATCapable )
        {
            bATCapable = false;
            bATEnrolled = false;

            bool bIsTablet = false;

            int iQueryResult;
            IntelCheckTDTProvider.TDT_CLIENT_VERSION wTDTClientVersion;
            IntelCheckTDTProvider._FW_VERSION wTDTBaseFWVersion;
            bool bResultAttained = IntelCheckTDTProvider.SharedInstance.CheckTDTAvailability(out iQueryResult, out wTDTClientVersion, out wTDTBaseFWVersion);
            if (bResultAttained)
            {
                IntelCheckTDTProvider.SharedInstance.ParseTDTAvailability(iQueryResult, wTDTClientVersion, out bATCapable, out bATEnrolled, out bIsTablet);
            }
            
            RegistryProvider.SharedInstance.WriteATAvailableToRegistry(bATCapable);
            RegistryProvider.SharedInstance.WriteATEnrolledToRegistry(bATEnrolled);
    
            return bResultAttained;
        }

        /// <summary>
        /// Carries values from the worker to the completion handler. Fields start at false or 0, so
        /// an early return reports no capability and no software.
        /// </summary>
        private class SystemCheckWorkflowResult
        {
            public bool Error = false;
            public bool ATCapable = false;
            public bool ATEnrolled = false;
            public bool IsTablet = false;
            public int ATSoftwareFoundCount = 0;
            public int ISVID = 0;
        }
    }
}
