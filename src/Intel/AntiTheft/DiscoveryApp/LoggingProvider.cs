/*
 * Gathers every log entry of a run into one static RunLog. At the end of the run it may send the
 * structured entries to the logging web service, and it then appends the text form to a file.
 * Callers add entries through the shared instance at any time. EndLogging should come last, since
 * it both submits and saves. StartLogging does nothing.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Intel.AntiTheft.DiscoveryApp.Properties;

namespace Intel.AntiTheft.DiscoveryApp
{
    class LoggingProvider
    {
        /// <summary>
        /// Because this is static, entries from every caller and every instance end up in the same
        /// log.
        /// </summary>
        protected static RunLog cRunLog = new RunLog();
        
        protected static LoggingProvider _sharedInstance = new LoggingProvider();
        public static LoggingProvider SharedInstance
        {
            get { return _sharedInstance; }
        }

        public void StartLogging()
        {
        }

        public void EndLogging()
        {
            // Submitting comes before saving. An error from the service call is added to the
            // RunLog first and is therefore still written to the file.
            if( ExternalSettingsManager.SharedInstance.SubmitMetrics() )
            {
				SubmitLogToService();
            }
            SaveLogToFile();
        }

		public void AddLogEntry( LogEntryType cType, string strValue )
		{
			cRunLog.AddLogEntry( cType, strValue );
		}

        public void AddLogEntries( List<LogEntry> listEntries )
        {
            foreach (LogEntry cEntry in listEntries)
            {
                cRunLog.AddLogEntry(cEntry);
            }
        }

		public void AddErrorLogEntry(Exception ex)
		{
			// The setting chooses between the full exception text, with type and stack trace, and
			// the message alone.
			if( Settings.Default.LogErrorDebug )
			{
				AddLogEntry( LogEntryType.Error, ex.ToString() );
			} else
			{
				AddLogEntry( LogEntryType.Error, ex.Message );
			}
		}

		public string LogToString()
		{
			return cRunLog.TextLog;
        }

        protected void SaveLogToFile()
        {
			if( Settings.Default.LogToFile )
            {
                TextWriter cWriter = null;
                try
                {
                    string strPath = Path.GetTempPath();
                    // An installed copy writes beside the executing assembly, and any other copy
                    // writes to the temp folder. CodeBase is a URI, so the path is passed through
                    // Uri and LocalPath to get back a file path.
                    if (ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
                    {
                        Uri cUri = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase));
                        strPath = cUri.LocalPath;
                    }
                    string strFilename = Settings.Default.LogFileName;
                    // The file is opened in append mode, so each run's text follows the earlier
                    // runs, separated by the dashed line.
                    cWriter = new StreamWriter(Path.Combine(strPath, strFilename), true, UTF8Encoding.UTF8);
                    cWriter.Write(LogToString());
                    cWriter.WriteLine("--------------------------------------------------------------------------------");
                    cWriter.Flush();
                    cWriter.Close();
                }
                catch (Exception ex)
                {
                    // A failure here is added to the RunLog after the text has already been
                    // written out.
                    SharedInstance.AddErrorLogEntry(ex);
                }
            }
        }

        protected void SubmitLogToService()
        {
            // Use 'using' to make sure the service always gets properly closed/disposed even 
            // if an exception is thrown.
            using (Logger cLoggerService = new Logger())
        	{
        	    try
        	    {
        		    // The structured list is sent as an array in one call. A failure is only
        		    // logged and does not stop the file save that follows.
        		    cLoggerService.LogApplicationRun(cRunLog.StructuredLog.ToArray());
                }
				catch (Exception ex)
				{
					LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
        	    }
            }
        }
    }
}
