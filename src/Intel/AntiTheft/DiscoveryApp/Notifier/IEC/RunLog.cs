using System;
using System.Text;

namespace Intel.AntiTheft.DiscoveryApp.Notifier.IEC
{
    /// <summary>
    /// One log entry of the notifier's run.
    /// </summary>
    class LogEntry
    {
        public LogEntryType Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The notifier's run log, kept as text lines in the discovery app's format.
    /// </summary>
    class RunLog
    {
        public string TextLog
        {
            get
            {
                return _sbTextLog.ToString();
            }
        }
        protected StringBuilder _sbTextLog = new StringBuilder();

        public void AddLogEntry(LogEntryType cType, string strValue)
        {
            AddLogEntry(new LogEntry { Type = cType, Value = strValue });
        }

        public void AddLogEntry(LogEntry cEntry)
        {
            // Each line reads "UTC time ("u" format) - Type : Value".
            _sbTextLog.AppendFormat("{0} - {1} : {2}{3}", DateTime.UtcNow.ToString("u"), cEntry.Type.ToString(), cEntry.Value, Environment.NewLine);
        }
    }
}
