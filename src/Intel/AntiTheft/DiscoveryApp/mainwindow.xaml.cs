/*
 * Drives a single-window wizard. Each Show...View method sets one status icon and a headline and
 * description, collapses every button, reveals only the buttons that fit the state, and usually
 * restores the window. Window_Loaded builds the header image, shows the checking view, and then
 * either starts the system check or shows the incompatible-OS view. The public Show methods let
 * code outside the window switch views. The service buttons minimize the window, show an
 * activating view and start activation for one WorkflowManager.DiscoveryService. Most text and
 * button choices depend on flags read from the ExternalSettingsManager and WorkflowManager
 * singletons, chiefly ApplicationIsInstalled(), which selects between a plain resource string and
 * its IEC variant.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using Microsoft.Win32;
using System.Globalization;

namespace Intel.AntiTheft.DiscoveryApp
{
	/// <summary>
    /// Logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Names the five status images. ShowIcon makes the chosen image visible and collapses the
		/// other four; None collapses all five.
		/// </summary>
		public enum DiscoveryIcon
		{
			None,
			Spinner,
			Stop,
			Yield,
			Success,
			Select
		}

		public MainWindow()
		{
			InitializeComponent();

			// The current UI culture decides the layout direction. In a right-to-left culture the
			// dock background is also swapped for a mirrored logo.
			if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
			{
				FlowDirection = System.Windows.FlowDirection.RightToLeft;
				// The cast throws InvalidCastException if MyDock.Background is a brush other than
				// an ImageBrush, and the next line throws NullReferenceException if the background
				// is null.
				ImageBrush iBrush = (ImageBrush) this.MyDock.Background;
				iBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/SeltaTec;component/Resources/Intel-Logo-Flip.png"));
			}
			else
			{
				FlowDirection = System.Windows.FlowDirection.LeftToRight;
			}
		}

		/// <summary>
		/// Frees a GDI object handle. It is used here for the handle that Bitmap.GetHbitmap
		/// returns.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            // The header artwork depends on the same installed flag that selects the IEC text
            // variants elsewhere.
            Bitmap imageBitmap = ExternalSettingsManager.SharedInstance.ApplicationIsInstalled() ? Intel.AntiTheft.DiscoveryApp.Properties.Resources.IECHeader : Intel.AntiTheft.DiscoveryApp.Properties.Resources.Header;
            // GetHbitmap creates a new GDI bitmap handle on each call, and the caller owns that
            // handle.
            IntPtr hBitmap = imageBitmap.GetHbitmap();
            HeaderImage.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                               hBitmap,
                               IntPtr.Zero,
                               Int32Rect.Empty,
                               BitmapSizeOptions.FromEmptyOptions());
            // The image source holds its own copy, so the GDI bitmap is freed here.
            DeleteObject(hBitmap);

			// The checking view calls RestoreWindow, so the optional minimize must come after it;
			// in the reverse order the restore would undo the minimize.
			ShowCheckingView();
			if (ExternalSettingsManager.SharedInstance.StartMinimized())
			{
				MinimizeWindow();
			}
			// The system check runs only on a compatible OS; otherwise the window goes straight to
			// the incompatible-OS view.
			if (WorkflowManager.SharedInstance.CheckOSCompatibility())
			{
				WorkflowManager.SharedInstance.RunSystemCheck();
			}
			else
			{
				((MainWindow)System.Windows.Application.Current.MainWindow).ShowOSNotCompatibleView();
			}
		}

		private void Window_Closed(object sender, System.EventArgs e)
		{

		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{

		}

		private void Window_Activated(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Opens the same settings URI as LearnMoreButton_Click.
		/// </summary>
		private void NotATCapableLearnMoreButton_Click(object sender, RoutedEventArgs e)
		{
			WorkflowManager.SharedInstance.OpenUriInBrowser(Properties.Settings.Default.UriAntiTheftLearnMore);
		}

		/// <summary>
		/// Uses the same service as IntelATButton_Click and differs only in the trial description
		/// strings. The window stays minimized because ShowActivatingServiceView never restores it.
		/// </summary>
		private void TryIntelATButton_Click(object sender, RoutedEventArgs e)
		{
			// Minimize our app
			MinimizeWindow();

			// Update our UI
            if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                ShowActivatingServiceView(Properties.Resources.HeadlineIntelAT, Properties.Resources.DescriptionIntelATTrial);
            }
            else
            {
                ShowActivatingServiceView(Properties.Resources.HeadlineIntelAT, Properties.Resources.DescriptionIntelATTrialIEC);
            }

			// Run our service activation
			WorkflowManager.SharedInstance.RunServiceActivation(WorkflowManager.DiscoveryService.Intel);
		}

		/// <summary>
		/// Public because TryAgainButton_Click also calls it directly. All four service handlers
		/// follow the same order: minimize, show the activating text, then start activation.
		/// </summary>
		public void IntelATButton_Click(object sender, RoutedEventArgs e)
		{
			// Minimize our app
			MinimizeWindow();

			// Update our UI
            if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                ShowActivatingServiceView(Properties.Resources.HeadlineIntelAT, Properties.Resources.DescriptionIntelAT);
            }
            else
            {
                ShowActivatingServiceView(Properties.Resources.HeadlineIntelAT, Properties.Resources.DescriptionIntelATIEC);
            }

			// Run our service activation
			WorkflowManager.SharedInstance.RunServiceActivation(WorkflowManager.DiscoveryService.Intel);
		}

		public void AbsoluteButton_Click(object sender, RoutedEventArgs e)
		{
			// Minimize our app
			MinimizeWindow();

			// Update our UI
            if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                ShowActivatingServiceView(Properties.Resources.HeadlineAbsolute, Properties.Resources.DescriptionAbsolute);
            }
            else
            {
                ShowActivatingServiceView(Properties.Resources.HeadlineAbsolute, Properties.Resources.DescriptionAbsoluteIEC);
            }

			// Run our service activation
			WorkflowManager.SharedInstance.RunServiceActivation(WorkflowManager.DiscoveryService.Absolute);
		}

		public void McAfeeButton_Click(object sender, RoutedEventArgs e)
		{
			// Minimize our app
			MinimizeWindow();

			// Update our UI
            if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                ShowActivatingServiceView(Properties.Resources.HeadlineMcAfee, Properties.Resources.DescriptionMcAfee);
            }
            else
            {
                ShowActivatingServiceView(Properties.Resources.HeadlineMcAfee, Properties.Resources.DescriptionMcAfeeIEC);
            }

			// Run our service activation
			WorkflowManager.SharedInstance.RunServiceActivation(WorkflowManager.DiscoveryService.McAfee);
		}

		public void NortonButton_Click(object sender, RoutedEventArgs e)
		{
			// Minimize our app
			MinimizeWindow();

			// Update our UI
            if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                ShowActivatingServiceView(Properties.Resources.HeadlineNorton, Properties.Resources.DescriptionNorton);
            }
            else
            {
                ShowActivatingServiceView(Properties.Resources.HeadlineNorton, Properties.Resources.DescriptionNortonIEC);
            }

			// Run our service activation
			WorkflowManager.SharedInstance.RunServiceActivation(WorkflowManager.DiscoveryService.Norton);
		}

		/// <summary>
		/// Stops the running activation and restarts it by calling the handler for the service
		/// WorkflowManager recorded as selected. The handlers ignore sender and event args, so a
		/// fresh RoutedEventArgs is enough.
		/// </summary>
		private void TryAgainButton_Click(object sender, RoutedEventArgs e)
		{
			// Restart service activation w/ the same app
			WorkflowManager.SharedInstance.StopServiceActivation();

			// If SelectedService matches none of the four cases, activation stays stopped and the
			// view is left as it was.
			switch (WorkflowManager.SharedInstance.SelectedService)
			{
				case WorkflowManager.DiscoveryService.Intel:
				{
					IntelATButton_Click(this, new RoutedEventArgs());
					break;
				}
				case WorkflowManager.DiscoveryService.Absolute:
				{
					AbsoluteButton_Click(this, new RoutedEventArgs());
					break;
				}
				case WorkflowManager.DiscoveryService.McAfee:
				{
					McAfeeButton_Click(this, new RoutedEventArgs());
					break;
				}
				case WorkflowManager.DiscoveryService.Norton:
				{
					NortonButton_Click(this, new RoutedEventArgs());
					break;
				}
			}
		}

		/// <summary>
		/// Backs the no-internet view's retry button. It shows the spinner view again, then reruns
		/// the same system check that Window_Loaded starts.
		/// </summary>
		private void TryInternetConnectionAgainButton_Click(object sender, RoutedEventArgs e)
		{
			ShowCheckingView();
			WorkflowManager.SharedInstance.RunSystemCheck();
		}

		/// <summary>
		/// Activation is stopped before the activation check runs, so the check does not overlap a
		/// running activation.
		/// </summary>
		private void ImDoneButton_Click(object sender, RoutedEventArgs e)
		{
			// Stop service activation
			WorkflowManager.SharedInstance.StopServiceActivation();

			WorkflowManager.SharedInstance.RunActivationCheck();
		}

		private void TechnicalSupportButton_Click(object sender, RoutedEventArgs e)
		{
			WorkflowManager.SharedInstance.GetTechnicalSupport();
		}

		private void ShareOnFacebookButton_Click(object sender, RoutedEventArgs e)
		{
			WorkflowManager.SharedInstance.OpenUriInBrowser(Properties.Settings.Default.UriFacebookShare);
		}

		private void ShareOnTwitterButton_Click(object sender, RoutedEventArgs e)
		{
			WorkflowManager.SharedInstance.OpenUriInBrowser(Properties.Settings.Default.UriTwitterShare);
		}

		private void ManageMyServiceButton_Click(object sender, RoutedEventArgs e)
		{
			WorkflowManager.SharedInstance.ManageService();
		}

		private void LearnMoreButton_Click(object sender, RoutedEventArgs e)
		{
			WorkflowManager.SharedInstance.OpenUriInBrowser(Properties.Settings.Default.UriAntiTheftLearnMore);
		}

		private void SelectServiceButton_Click(object sender, RoutedEventArgs e)
		{
			WorkflowManager.SharedInstance.OpenUriInBrowser(Properties.Settings.Default.UriSelectService);
		}

		private void TabletSelectServiceButton_Click(object sender, RoutedEventArgs e)
		{
			WorkflowManager.SharedInstance.OpenUriInBrowser(Properties.Settings.Default.UriTabletSelectService);
		}

		private void PrivacyButton_Click(object sender, RoutedEventArgs e)
		{
			WorkflowManager.SharedInstance.OpenUriInBrowser(Properties.Settings.Default.UriPrivacy);
		}

		private void TrademarksButton_Click(object sender, RoutedEventArgs e)
		{
			WorkflowManager.SharedInstance.OpenUriInBrowser(Properties.Settings.Default.UriTrademarks);
		}

		/// <summary>
		/// Shows the spinner with no buttons. Both the installed and the not-installed variants
		/// change only the text.
		/// </summary>
		public void ShowCheckingView()
		{
			ShowIcon(DiscoveryIcon.Spinner);
            if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineChecking);
                SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionChecking);
            }
            else
            {
                SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineCheckingIEC);
                SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionCheckingIEC);
            }
			// HideAllButtons comes before any reveal in every view. Revealing a button first would
			// let this call collapse it again.
			HideAllButtons();
			// Restoring here undoes the minimize that the service handlers apply.
			RestoreWindow();
		}

		public void ShowOSNotCompatibleView()
		{
			ShowIcon(DiscoveryIcon.Stop);
            if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineOSNotCompatible);
                SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionOSNotCompatible);
            }
            else
            {
                SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineOSNotCompatibleIEC);
                SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionOSNotCompatibleIEC);
            }
			HideAllButtons();
			RestoreWindow();
		}

		/// <summary>
		/// Leaves only the retry button visible, which leads back to the checking view.
		/// </summary>
		public void ShowNoInternetConnectionView()
		{
			ShowIcon(DiscoveryIcon.Yield);
			SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineNoInternetConnection);
			SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionNoInternetConnection);
			HideAllButtons();
			TryInternetConnectionAgainButton.Visibility = Visibility.Visible;
			RestoreWindow();
		}

		/// <summary>
		/// The only way forward from this view is the learn-more button.
		/// </summary>
		public void ShowNotATCapableView()
		{
			ShowIcon(DiscoveryIcon.Stop);
			SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineNotATCapable);
			SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionNotATCapable);
			HideAllButtons();
			NotATCapableLearnMoreButton.Visibility = Visibility.Visible;
			RestoreWindow();
		}

		/// <summary>
		/// The share buttons depend only on OfferSocialSharing. The description follows a
		/// precedence order: service management first, then social sharing, then empty. For
		/// example, with management off and sharing on, the installed flag picks the NoManage text
		/// and both share buttons show, but the manage button does not.
		/// </summary>
		public void ShowAlreadyEnrolledView()
		{
			ShowIcon(DiscoveryIcon.Success);
			SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineAlreadyEnrolled);
			HideAllButtons();
			
			if (ExternalSettingsManager.SharedInstance.OfferSocialSharing())
			{
				ShareOnFacebookButton.Visibility = Visibility.Visible;
				ShareOnTwitterButton.Visibility = Visibility.Visible;
			}

			if (WorkflowManager.SharedInstance.AllowServiceManagement())
			{
				SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionAlreadyEnrolled);
				ManageMyServiceButton.Visibility = Visibility.Visible;
			}
			else if (ExternalSettingsManager.SharedInstance.OfferSocialSharing())
			{
                if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
                {
                    SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionAlreadyEnrolledNoManage);
                }
                else
                {
                    SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionAlreadyEnrolledNoManageIEC);
                }
			}
			else
			{
				// Setting Text replaces any inlines left by an earlier SetTextBlockFormattedText
				// call, so no old description survives.
				DescriptionTextBlock.Text = string.Empty;
			}
			RestoreWindow();
		}

		/// <summary>
		/// No buttons are revealed, so this view offers no action inside the window.
		/// </summary>
		public void ShowErrorView()
		{
			ShowIcon(DiscoveryIcon.Stop);
			SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineError);
            if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionError);
            }
            else
            {
                SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionErrorInstalled);
            }
			HideAllButtons();
			RestoreWindow();
		}

		/// <summary>
		/// Each of the four providers is asked separately whether its software was found, so any
		/// combination of the four service buttons can appear. If none is found, the view has text
		/// but no buttons.
		/// </summary>
		public void ShowSoftwareSelectionView()
		{
			ShowIcon(DiscoveryIcon.Select);
			SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineSelectService);
            if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionSelectService);
            }
            else
            {
                SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionSelectServiceIEC);
            }
			HideAllButtons();
			
			if (IntelAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware())
				IntelATButton.Visibility = Visibility.Visible;
			
			if (AbsoluteAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware())
                AbsoluteButton.Visibility = Visibility.Visible;
			
			if (McAfeeAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware())
				McAfeeButton.Visibility = Visibility.Visible;

			if (NortonAntiTheftSoftwareProvider.SharedInstance.FoundATServiceSoftware())
                NortonButton.Visibility = Visibility.Visible;
			
			RestoreWindow();
		}

		/// <summary>
		/// Reuses the select-service headline and offers only the trial button.
		/// </summary>
		public void ShowIntelATTrialView()
		{
			ShowIcon(DiscoveryIcon.Select);
			SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineSelectService);
			SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionTryIntelAT);
			HideAllButtons();
			TryIntelATButton.Visibility = Visibility.Visible;
			RestoreWindow();
		}

		/// <summary>
		/// The installed flag picks both the text and the single button: the learn-more button when
		/// not installed, the select-service button when installed.
		/// </summary>
		public void ShowNoATServiceView()
		{
			ShowIcon(DiscoveryIcon.Yield);
			SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineNoATService);
			HideAllButtons();
			if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
			{
				SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionNoAtService);
				LearnMoreButton.Visibility = Visibility.Visible;
			}
			else
			{
                SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionNoAtServiceIEC);
				SelectServiceButton.Visibility = Visibility.Visible;
			}

			RestoreWindow();
		}

		/// <summary>
		/// Shows only the tablet select-service button, which opens its own settings URI.
		/// </summary>
		public void ShowTabletSelectServiceView()
		{
			ShowIcon(DiscoveryIcon.Select);
			SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineSelectService);
			HideAllButtons();
            SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionNoAtServiceIEC);
			TabletSelectServiceButton.Visibility = Visibility.Visible;
			RestoreWindow();
		}

		public void ShowActivatingServiceView(string strHeadline, string strDescription)
		{
			ShowIcon(DiscoveryIcon.Spinner);
			SetTextBlockFormattedText(HeadlineTextBlock, strHeadline);
			SetTextBlockFormattedText(DescriptionTextBlock, strDescription);
			HideAllButtons();

            if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                TryAgainButton.Visibility = Visibility.Visible;
                ImDoneButton.Visibility = Visibility.Visible;
            }
		}

		/// <summary>
		/// The technical-support button is always shown. OfferIATSTrial takes precedence over the
		/// installed flag. With no trial offered, not-installed shows only support, and installed
		/// also shows try-again.
		/// </summary>
		public void ShowActivationFailedView()
		{
			ShowIcon(DiscoveryIcon.Stop);
			SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineActivationFailed);
			HideAllButtons();
			TechnicalSupportButton.Visibility = Visibility.Visible;
			if (ExternalSettingsManager.SharedInstance.OfferIATSTrial())
			{
				SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionActivationFailed);
				TryIntelATButton.Visibility = Visibility.Visible;
			}
			else if (!ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
			{
				SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionActivationFailedNoTrial);
			}
			else
			{
                SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionActivationFailedNoTrialIEC);
				TryAgainButton.Visibility = Visibility.Visible;
			}
			RestoreWindow();
		}

		/// <summary>
		/// The description is first chosen by ReturnToIEC and then overwritten when social sharing
		/// is offered. For example, with ReturnToIEC true and sharing on, the final text is
		/// DescriptionSuccessIEC, both share buttons show, and learn-more stays hidden.
		/// </summary>
		public void ShowActivationSuccessView()
		{
			ShowIcon(DiscoveryIcon.Success);
			SetTextBlockFormattedText(HeadlineTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.HeadlineSuccess);
			if (ExternalSettingsManager.SharedInstance.ReturnToIEC())
			{	
				SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionSuccessIECNoSocial);
			}
			else
			{
				SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionSuccessNoSocial);
			}
			HideAllButtons();
			if (ExternalSettingsManager.SharedInstance.OfferSocialSharing())
			{
				if (ExternalSettingsManager.SharedInstance.ReturnToIEC())
				{
					SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionSuccessIEC);
				}
				else
				{
					SetTextBlockFormattedText(DescriptionTextBlock, Intel.AntiTheft.DiscoveryApp.Properties.Resources.DescriptionSuccess);
				}
				ShareOnFacebookButton.Visibility = Visibility.Visible;
				ShareOnTwitterButton.Visibility = Visibility.Visible;
			}

			// The learn-more button appears only when the flow does not return to IEC.
			if (!ExternalSettingsManager.SharedInstance.ReturnToIEC())
			{
				LearnMoreButton.Visibility = Visibility.Visible;
			}

			RestoreWindow();
		}

		#region UI Helpers
		/// <summary>
		/// Collapsed removes the hidden images from layout, so the visible icon takes their place
		/// instead of leaving a gap.
		/// </summary>
		protected void ShowIcon(DiscoveryIcon iIcon)
		{
			SpinnerIconImage.Visibility = (iIcon == DiscoveryIcon.Spinner) ? Visibility.Visible : Visibility.Collapsed;
			StopIconImage.Visibility = (iIcon == DiscoveryIcon.Stop) ? Visibility.Visible : Visibility.Collapsed;
			YieldIconImage.Visibility = (iIcon == DiscoveryIcon.Yield) ? Visibility.Visible : Visibility.Collapsed;
			SuccessIconImage.Visibility = (iIcon == DiscoveryIcon.Success) ? Visibility.Visible : Visibility.Collapsed;
			SelectIconImage.Visibility = (iIcon == DiscoveryIcon.Select) ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Collapses all sixteen buttons that the views reveal. A new button must be added here, or
		/// it will stay visible when the view changes.
		/// </summary>
		protected void HideAllButtons()
		{
			NotATCapableLearnMoreButton.Visibility = Visibility.Collapsed;
			TryIntelATButton.Visibility = Visibility.Collapsed;
			IntelATButton.Visibility = Visibility.Collapsed;
            AbsoluteButton.Visibility = Visibility.Collapsed;
			McAfeeButton.Visibility = Visibility.Collapsed;
			NortonButton.Visibility = Visibility.Collapsed;
			TryAgainButton.Visibility = Visibility.Collapsed;
			TryInternetConnectionAgainButton.Visibility = Visibility.Collapsed;
			ImDoneButton.Visibility = Visibility.Collapsed;
			TechnicalSupportButton.Visibility = Visibility.Collapsed;
			ShareOnFacebookButton.Visibility = Visibility.Collapsed;
			ShareOnTwitterButton.Visibility = Visibility.Collapsed;
			ManageMyServiceButton.Visibility = Visibility.Collapsed;
			LearnMoreButton.Visibility = Visibility.Collapsed;
			SelectServiceButton.Visibility = Visibility.Collapsed;
			TabletSelectServiceButton.Visibility = Visibility.Collapsed;
		}

		public void MinimizeWindow()
		{
			WindowState = System.Windows.WindowState.Minimized;
		}

		/// <summary>
		/// Setting Normal also takes the window out of Maximized, not only out of Minimized.
		/// </summary>
		public void RestoreWindow()
		{
			WindowState = System.Windows.WindowState.Normal;
		}

		/// <summary>
		/// Formats (i.e. superscripts) registered trademarks.
		/// </summary>
		protected void SetTextBlockFormattedText(TextBlock tbTarget, string strUnformattedText)
		{
			// A null target is ignored. A null string still throws at IndexOf when the target is
			// non-null.
			if (null != tbTarget)
			{
				if (strUnformattedText.IndexOf("®") != -1)
				{
					// Clearing first matters because the target may still hold inlines from an
					// earlier call.
					tbTarget.Inlines.Clear();
					string[] strsParts;

					// n registered marks split the text into n+1 parts. For example, "A®B®" gives
					// "A", "B" and "", which become the runs A, ®, B, ® and an empty run.
					strsParts = strUnformattedText.Split('®');

					for (int i = 0; i < strsParts.Length; ++i)
					{
						Run rTemp = new Run(strsParts[i]);
						tbTarget.Inlines.Add(rTemp);
						
						// A mark run goes between consecutive parts only, so none is added after
						// the last part.
						if (i < strsParts.Length - 1)
						{
							Run rTemp2 = new Run("®");
							// Sizes the superscript from the block's font size: 19 becomes 11, 13
							// becomes 9, and any other size is scaled by 0.6, so 15 gives 9.
							rTemp2.FontSize = (tbTarget.FontSize == 19) ? 11 : (tbTarget.FontSize == 13) ? 9 : tbTarget.FontSize * 0.6;
							// Top alignment raises the smaller mark so it reads as a superscript.
							rTemp2.BaselineAlignment = BaselineAlignment.Top;
							tbTarget.Inlines.Add(rTemp2);
						}
					}
				}
				else
				{
					// Text without a mark is assigned directly, which also replaces any runs a
					// previous formatted call added.
					tbTarget.Text = strUnformattedText;
				}
			}
		}
		#endregion
	}
}
