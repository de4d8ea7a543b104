namespace Intel.AntiTheft.DiscoveryApp
{
    public class App : System.Windows.Application
    {
        protected override void OnStartup( System.Windows.StartupEventArgs e )
        {
            // Block the Application being open more than once
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            var processes = new System.Collections.Generic.List<System.Diagnostics.Process>( System.Diagnostics.Process.GetProcessesByName( currentProcess.ProcessName ) );
            if ( processes.Count > 1 )
            {
                foreach ( var process in processes )
                {
                    if ( process.Id != currentProcess.Id )
                    {
                        UnmanagedCodeWrapper.SharedInstance.ShowAndActivateWindow( process.MainWindowHandle );

                        WorkflowManager.SharedInstance.AutoClosing = true;
                        Current.Shutdown();
                        return;
                    }
                }
            }

            base.OnStartup( e );
        }

        private void App_Startup( object sender, System.Windows.StartupEventArgs e )
        {
            // Let the WorkflowManager know we are starting up
            WorkflowManager.SharedInstance.ApplicationStarting();

            // Log any command line options
            foreach ( var arg in e.Args )
            {
                LoggingProvider.SharedInstance.AddLogEntry( LogEntryType.Informational, string.Format( "Command Line Argument: {0}", arg ) );
            }
        }

        private void App_Exit( object sender, System.Windows.ExitEventArgs e )
        {
            // Let the WorkflowManager know we are exiting
            WorkflowManager.SharedInstance.ApplicationEnding();
        }

        public string ApplicationVersion()
        {
            string versionStr = "0.0.0.0";

            try
            {
                //get version number from network deploy
                if ( System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed )
                {
                    versionStr = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
                }
                else//get version number from executing assembly
                {
                    var info = System.Reflection.Assembly.GetExecutingAssembly();
                    if ( info != null )
                    {
                        versionStr = info.GetName().Version.ToString();
                    }
                }
            }
            catch ( System.Exception ex )
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry( ex );
            }

            return versionStr;
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute( "PresentationBuildTasks", "4.0.0.0" )]
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            this.Startup += new System.Windows.StartupEventHandler( this.App_Startup );
            this.Exit += new System.Windows.ExitEventHandler( this.App_Exit );
            this.StartupUri = new System.Uri( "MainWindow.xaml", System.UriKind.Relative );
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute( "PresentationBuildTasks", "4.0.0.0" )]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
