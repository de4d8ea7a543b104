using System;
using System.Windows;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace Intel.AntiTheft.DiscoveryApp
{
	/// <summary>
	/// WorkflowManager provides the main logic for the Discovery App.
	/// </summary>
	class WorkflowManager
	{
		#region Static Singleton

		protected static WorkflowManager _sharedInstance = new WorkflowManager();
		public static WorkflowManager SharedInstance
		{
			get
			{
				return _sharedInstance;
			}
		}

		#endregion

		public enum DiscoveryService
		{
			None,
			Intel,
			Absolute,
			McAfee,
			Norton
		};

		public DiscoveryService SelectedService { get; set; }
		public ISVATSoftwareProfile SelectedProfile { get; set; }
		public bool Activating { get; set; }
		public bool AutoClosing { get; set; }

		/// <summary>
		/// Preforms actions needed to be done when the application is first starting.
		/// </summary>
		public void ApplicationStarting()
		{
			LoggingProvider.SharedInstance.StartLogging();
			LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.ApplicationStarted, DateTime.UtcNow.ToString("u"));
			LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.DiscoveryAppVersion, (Application.Current as App).ApplicationVersion());
		}

		/// <summary>
		/// Preforms actions needed before exiting the application.
		/// Cleans up temp files that have been copied by the application.
		/// Frees the TDT native library.
		/// Redirects to Return URI from IEC if needed.
		/// </summary>
		public void ApplicationEnding()
		{
			// Activation is asked to stop before the native library is freed and temp files are
			// removed, so teardown comes after any running activation.
			StopServiceActivation();

			IntelCheckTDTProvider.SharedInstance.FreeCheckTDTLibrary();

			UnmanagedCodeWrapper.SharedInstance.CleanUpTempFiles();

			ReturnToIECIfNeeded();

			// The end entry is added before EndLogging so that it is part of the log.
			LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.ApplicationEnded, DateTime.UtcNow.ToString("u"));
			LoggingProvider.SharedInstance.EndLogging();
		}

		/// <summary>
		/// Redirects user to return URI from IEC.
		/// </summary>
		protected void ReturnToIECIfNeeded()
		{
			// The return page is opened only when the external settings ask for it and the app is
			// not closing itself automatically.
			if (ExternalSettingsManager.SharedInstance.ReturnToIEC())
			{
				if (!AutoClosing)
				{
					try
					{
						string strReturnUri = String.Empty;
						string[] args = Environment.GetCommandLineArgs();
						if (args != null && args.Length >= 1)
						{
							// Every argument is scanned, the executable path included. If several
							// contain "returnuri=", the last one wins, and within an argument
							// everything after the first occurrence is taken.
							foreach (string strArg in args)
							{
								string strArgLower = strArg.ToLower();
								if (strArgLower.IndexOf("returnuri=") != -1)
								{
									strReturnUri = strArg.Substring(strArgLower.IndexOf("returnuri=") + ("returnuri=").Length);
								}
							}
						}

						LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, String.Format("ReturnUri: {0}", strReturnUri));

						Uri uriReturn;
						// An empty, whitespace-only or relative value opens nothing, but the value
						// read is still logged above.
						if (!String.IsNullOrWhiteSpace(strReturnUri) && Uri.TryCreate(strReturnUri.Trim(), UriKind.Absolute, out uriReturn))
						{
							ProcessStartInfo psiIEC = new ProcessStartInfo("rundll32.exe");
							psiIEC.Verb = "open";
							psiIEC.UseShellExecute = false; // Doesn't work well in Win 8.
							// rundll32 passes the absolute URI to url.dll's FileProtocolHandler,
							// so the system's default handler opens it.
							psiIEC.Arguments = String.Format("url.dll ,FileProtocolHandler {0}", uriReturn.AbsoluteUri);
							Process.Start(psiIEC);
						}
					}
					catch (Exception exc)
					{
						// Failures are only logged so that shutdown carries on.
						LoggingProvider.SharedInstance.AddErrorLogEntry(exc);
					}
				}
			}
		}

		/// <summary>
		/// Checks if the current version of Windows is compatible with DiscoveryApp.
		/// </summary>
		/// <returns>True is compatible. False otherwise.</returns>
		public bool CheckOSCompatibility()
		{
			// The WMI values are only logged. The compatibility decision below rests on
			// Environment.OSVersion alone.
			LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.OSEdition, WMIProvider.SharedInstance.QueryPropertyValue("Win32_OperatingSystem", "Caption").ToString());
			LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.OSArchitecture, WMIProvider.SharedInstance.QueryPropertyValue("Win32_OperatingSystem", "OSArchitecture").ToString());
			LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.OSVersion, WMIProvider.SharedInstance.QueryPropertyValue("Win32_OperatingSystem", "Version").ToString());
			LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.OSLocale, WMIProvider.SharedInstance.QueryPropertyValue("Win32_OperatingSystem", "Locale").ToString());
			LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.OSLanguage, WMIProvider.SharedInstance.QueryPropertyValue("Win32_OperatingSystem", "OSLanguage").ToString());
			
			OperatingSystem os = Environment.OSVersion;
			// Version 6.1 or higher passes. For example 6.0 fails, while 6.1, 6.3 and 10.0 pass.
			if (os.Version.Major > 6 ||
				(os.Version.Major == 6 && os.Version.Minor >= 1))
			{
				LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.OSCompatibility, true.ToString());
				return true;
			}

			LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.OSCompatibility, false.ToString());
			return false;
		}

	 /// <summary>
		/// Main workflow entry point to check for Anti Theft software enrollment state.
		/// Initiates workflow to determine if a 3rd party pc security software is installed, and then checks if
		/// that software is enrolled in Anti Theft Services.
		/// </summary>
		public void RunSystemCheck()
		{
			// The connectivity check runs only when the application is installed. Otherwise the
			// system check starts without it.
			if (ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
			{
				if (!IsInternetConnected())
				{
					(Application.Current.MainWindow as MainWindow).ShowNoInternetConnectionView();
					return;
				}
			}

			SystemCheckWorkflow.SharedInstance.RunSystemCheckWorkflowAsync();
		}

		/// <summary>
		/// Initiates a service enrollement/activation.
		/// </summary>
		/// <param name="iService">An enumerator for which Anti Theft Service we want to enroll the user for.</param>
		public void RunServiceActivation(DiscoveryService iService)
		{
			// The stored service is later logged as the result and decides which profile is
			// activated.
			SelectedService = iService;
			RunServiceActivation();
		}

		/// <summary>
		/// Initiates a service enrollement/activation.
		/// </summary>
		public void RunServiceActivation()
		{
			// Activating is set here and is not cleared by this class.
			Activating = true;

			switch (SelectedService)
			{
				case DiscoveryService.Intel:
					{
						// When no Intel profile was matched, the trial profile is used and written
						// back to the provider, so later reads see it.
						if (IntelAntiTheftSoftwareProvider.SharedInstance.MatchedProfile == null)
						{
								IntelAntiTheftSoftwareProvider.SharedInstance.MatchedProfile = IntelAntiTheftSoftwareProvider.SharedInstance.TrialProfile;
						}
						SelectedProfile = IntelAntiTheftSoftwareProvider.SharedInstance.MatchedProfile;
					}
					break;
				case DiscoveryService.Absolute:
					{
						SelectedProfile = AbsoluteAntiTheftSoftwareProvider.SharedInstance.MatchedProfile;
					}
					break;
				case DiscoveryService.McAfee:
					{
						SelectedProfile = McAfeeAntiTheftSoftwareProvider.SharedInstance.MatchedProfile;
					}
					break;
				case DiscoveryService.Norton:
					{
						SelectedProfile = NortonAntiTheftSoftwareProvider.SharedInstance.MatchedProfile;
					}
					break;
			}

			ActivateATServiceWorkflow.SharedInstance.RunActivateATServiceWorkflowAsync(SelectedProfile);
		}

		/// <summary>
		/// Stops service activation workflow if its running.
		/// </summary>
		public void StopServiceActivation()
		{
			ActivateATServiceWorkflow.SharedInstance.StopActivateATServiceWorkflowAsync();
		}

		/// <summary>
		/// Called for post enrollment to check if activation was successful.
		/// </summary>
		public void RunActivationCheck()
		{
			bool bATActivated = false;
			bool bATCapable = false;

			// Both flags come from one enrollment check. If the system is not capable, the
			// activated flag is ignored and no result is logged.
			SystemCheckWorkflow.SharedInstance.CheckATEnrollment(out bATActivated, out bATCapable);

			if (bATCapable)
			{
				if (bATActivated)
				{
					(Application.Current.MainWindow as MainWindow).ShowActivationSuccessView();
					// On success the result entry holds the service name; on failure it holds
					// "False".
					LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Result, SelectedService.ToString());
				}
				else
				{
					(Application.Current.MainWindow as MainWindow).ShowActivationFailedView();
					LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Result, false.ToString());
				}
			}
			else
			{
				(Application.Current.MainWindow as MainWindow).ShowNotATCapableView();
			}

			(Application.Current.MainWindow as MainWindow).RestoreWindow();
		}

		public Boolean AllowServiceManagement()
		{
			// Management is offered only when exactly one anti-theft product was found. Zero or
			// several give false.
			return ( SystemCheckWorkflow.SharedInstance.ATSoftwareFoundCount == 1 );
		}

		public Boolean ManageService()
		{
			if ( AllowServiceManagement() )
			{
				// Providers are tried in a fixed order: Intel, Absolute, McAfee, Norton. The first
				// one found is managed.
				if ( IntelAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware() )
				{
					return IntelAntiTheftSoftwareProvider.SharedInstance.ManageATService();
				}
				else if (AbsoluteAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware() )
				{
					return AbsoluteAntiTheftSoftwareProvider.SharedInstance.ManageATService();
				}
				else if (McAfeeAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware() )
				{
					return McAfeeAntiTheftSoftwareProvider.SharedInstance.ManageATService();
				}
				else if ( NortonAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware() )
				{
					return NortonAntiTheftSoftwareProvider.SharedInstance.ManageATService();
				}
			}

			return false;
		}

		public void GetTechnicalSupport()
		{
			// Uses the profile chosen by the last activation run.
			OpenUriInBrowser(SelectedProfile.TechnicalSupportUri);
		}

		public void ApplicationError()
		{
			(Application.Current.MainWindow as MainWindow).ShowErrorView();
		}

		public void OpenUriInBrowser(string strUri)
		{
			try
			{
				// The URI itself is started as the process, so the shell opens it with its default
				// handler. Failures are logged and not rethrown.
				ProcessStartInfo psi = new ProcessStartInfo(strUri);
				Process.Start(psi);
			}
			catch (Exception exc)
			{
				LoggingProvider.SharedInstance.AddErrorLogEntry(exc);
			}
		}

		/// <summary>
		/// Check if device has an INTERNET connection.
		/// </summary>
		/// <returns>TRUE is device has connection to the internet.</returns>
		protected bool IsInternetConnected()
		{
			// This reports only whether some network interface is up, not whether the internet can
			// actually be reached.
			if (NetworkInterface.GetIsNetworkAvailable())
			{
				return true;
			}
			else
			{
				LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Error, "No network available.");
				return false;
			}
		}
	}
}
