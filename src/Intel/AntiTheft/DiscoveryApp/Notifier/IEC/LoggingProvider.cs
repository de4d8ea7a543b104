/*
 * Collects the log entries of one run in a static in-memory RunLog and, when EndLogging is called,
 * appends the whole text plus a separator line to ATDiscoveryAppNotifier.log in the assembly's
 * directory. Entries can be added at any time; StartLogging does nothing, so nothing reaches the
 * disk until EndLogging.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;

namespace Intel.AntiTheft.DiscoveryApp.Notifier.IEC
{
    class LoggingProvider
    {
        /// <summary>
        /// Static, so every caller shares one log for the lifetime of the process.
        /// </summary>
        static protected RunLog cRunLog = new RunLog();
        protected const string LOG_FILE_NAME = "ATDiscoveryAppNotifier.log";
        protected static LoggingProvider _sharedInstance = new LoggingProvider();
        public static LoggingProvider SharedInstance {  get { return _sharedInstance; } }

        public void StartLogging()
        {
        }

        public void EndLogging()
        {
           SaveLogToFile();
        }

        public void AddLogEntry(LogEntryType cType, string strValue)
        {
            cRunLog.AddLogEntry(cType, strValue);
        }

        public void AddLogEntries(List<LogEntry> listEntries)
        {
            foreach(LogEntry cEntry in listEntries)
                cRunLog.AddLogEntry(cEntry);
        }

        public void AddErrorLogEntry(Exception ex)
        {
            // Only the message is kept; the exception type and stack trace are dropped.
            AddLogEntry(LogEntryType.Error, ex.Message);
        }

        public string LogToString()
        {
            return cRunLog.TextLog;
        }

        protected void SaveLogToFile()
        {
            try
            {
                // CodeBase is a file URI; going through Uri and LocalPath turns its directory into
                // a plain file-system path.
                Uri uriCodeBase = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase));
                string strPath = uriCodeBase.LocalPath;
                string strFilename = LOG_FILE_NAME;
                // Opened in append mode with UTF-8, so each run adds to the end of the existing
                // file.
                TextWriter twLogFile = new StreamWriter(Path.Combine(strPath, strFilename), true, Encoding.UTF8);
                twLogFile.Write(LogToString());
                twLogFile.WriteLine("--------------------------------------------------------------------------------");
                twLogFile.Flush();
                twLogFile.Close();
            }
            catch (Exception ex)
            {
                // A failed save is recorded only in the in-memory log.
                SharedInstance.AddErrorLogEntry(ex);
            }
        }
    }
}
