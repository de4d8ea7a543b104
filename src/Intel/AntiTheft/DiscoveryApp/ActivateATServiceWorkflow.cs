using System;
using System.ComponentModel;

namespace Intel.AntiTheft.DiscoveryApp
{
    /// <summary>
    /// Stores the results of the activation workflow
    /// </summary>
    class ActivateATServiceWorkflowResult
    {
        /// <summary>
        /// When true, ActivateATServiceWorkCompleted sends the user to the application error page
        /// and skips the activation check.
        /// </summary>
        public bool Error;
        /// <summary>
        /// Set only when the wait loop sees CancellationPending. It suppresses the activation check
        /// after completion.
        /// </summary>
        public bool Cancelled;

        public ActivateATServiceWorkflowResult()
        {
            Error = false;
            Cancelled = false;
        }
    }

    /// <summary>
    /// Provides methods for running in an activation workflow
    /// </summary>
    class ActivateATServiceWorkflow
    {

        #region "Properties"

        /// <summary>
        /// Provides access to the singleton instance
        /// </summary>
        public static ActivateATServiceWorkflow SharedInstance
        {
            get { return _sharedInstance; }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Starts the workflow in a background worker thread
        /// </summary>
        /// <param name="cSoftwareProfile"></param>
        public void RunActivateATServiceWorkflowAsync(ISVATSoftwareProfile cSoftwareProfile)
        {
            // Make sure any past attempts are stopped
            StopActivateATServiceWorkflowAsync();

            // Create new background worker
            _bgWorker = new BackgroundWorker();
            _bgWorker.WorkerReportsProgress = false;
            _bgWorker.DoWork += new DoWorkEventHandler(DoActivateATServiceWork);
            // CancelAsync in StopActivateATServiceWorkflowAsync throws InvalidOperationException
            // unless this is true.
            _bgWorker.WorkerSupportsCancellation = true;
            // RunWorkerCompleted is raised on the synchronization context that was current when
            // RunWorkerAsync was called. That is the UI thread when the workflow is started from
            // it.
            _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ActivateATServiceWorkCompleted);

            // Kick off background worker
            _bgWorker.RunWorkerAsync(cSoftwareProfile);

        }

        /// <summary>
        /// Stops the workflow background worker thread
        /// </summary>
        public void StopActivateATServiceWorkflowAsync()
        {
            if (_bgWorker != null)
            {
                // Cancel any async operation
                try
                {
                    // CancelAsync only sets CancellationPending. The old worker keeps running
                    // until its wait loop sees the flag, and its completed handler still fires,
                    // with Cancelled set.
                    _bgWorker.CancelAsync();
                    _bgWorker = null;
                }
                catch (Exception ex)
                {
                    LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
                }
            }
        }

        /// <summary>
        /// Do work in the background worker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoActivateATServiceWork(object sender, DoWorkEventArgs e)
        {
            // Create new results object
            ActivateATServiceWorkflowResult results = new ActivateATServiceWorkflowResult();

            // The worker always sets e.Result, so the completed handler sees a result object
            // rather than null on these argument errors.
            if ((sender == null) || !(sender is BackgroundWorker))
            {
                // Result error
                results.Error = true;
            }
            else
            {
                // Get backgroundworker object
                BackgroundWorker bw = sender as BackgroundWorker;

                // Retrieve installation profile information  
                if ((e.Argument == null) || !(e.Argument is ISVATSoftwareProfile))
                {
                    results.Error = true;
                }
                else
                {
                    // Get profile
                    ISVATSoftwareProfile cSoftwareProfile = e.Argument as ISVATSoftwareProfile;

                    // Launch installation profile
                    cSoftwareProfile.Provider.InstallATServiceSoftware(bw, results);
                }
            }

            // Send results to any registered handler
            e.Result = results;

        }

        /// <summary>
        /// Get called when the background thread has completed to handle logic post installation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActivateATServiceWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // Check for an exception
            if (e.Error != null)
            {
                // Put in the exception into a result
                LoggingProvider.SharedInstance.AddErrorLogEntry(e.Error);

                // Go to application error page
                WorkflowManager.SharedInstance.ApplicationError();

                // When DoWork throws, reading e.Result throws as well, so the handler must return
                // before the result checks below.
                return;
            }
            
            // Otherwise, check out results
            if (e.Result == null || e.Result is ActivateATServiceWorkflowResult == false)
            {
                // Go to application error page
                WorkflowManager.SharedInstance.ApplicationError();

                return;
            }

            // Confirm no error results from installation
            ActivateATServiceWorkflowResult results = (ActivateATServiceWorkflowResult)e.Result;
            if (results.Error) 
            {
                WorkflowManager.SharedInstance.ApplicationError();
                return;
            }

            // Run activation check if not cancelled
            if (results.Cancelled == false) 
            {                
                // Both an enrollment detected by polling and a timeout end here with Cancelled
                // false, so both trigger the check.
                WorkflowManager.SharedInstance.RunActivationCheck();                                            
            }
            
        }

        /// <summary>
        /// Determines the enrollment status of AT
        /// </summary>
        /// <param name="bATEnrolled">True indicates the system is enrolled in AT</param>
        /// <param name="bATCapable">True indicates the system is AT capable</param>
        /// <returns></returns>
        public bool CheckATEnrollment(out bool bATEnrolled, out bool bATCapable)
        {
            // Out values and return value come straight from SystemCheckWorkflow.
            return SystemCheckWorkflow.SharedInstance.CheckATEnrollment(out bATEnrolled, out bATCapable);
        }

        #endregion

        #region "Private Fields"

        /// <summary>
        /// Stores the singleton instance for this class
        /// </summary>
        protected static ActivateATServiceWorkflow _sharedInstance = new ActivateATServiceWorkflow();

        /// <summary>
        /// Stores the background worker thread running the activation workflow
        /// </summary>
        protected BackgroundWorker _bgWorker;

        #endregion
    }
}
