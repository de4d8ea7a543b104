/*
 * Keeps one run's log in two forms: each added entry goes into a list and is also written as a
 * timestamped text line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace Intel.AntiTheft.DiscoveryApp
{
	class RunLog
	{
		public string TextLog
		{
			get
			{
				return _sbTextLog.ToString();
			}
		}
		protected StringBuilder _sbTextLog;

		public List<LogEntry> StructuredLog
		{
			get
			{
				// Returns the live list, so entries added to it directly never appear in TextLog.
				return _listLogEntries;
			}
		}
		protected List<LogEntry> _listLogEntries;

		public RunLog()
		{
			_sbTextLog = new StringBuilder();
			_listLogEntries = new List<LogEntry>();
		}

		public void AddLogEntry(LogEntryType cType, string strValue)
		{
			LogEntry cEntry = new LogEntry();
			cEntry.Type = cType;
			cEntry.Value = strValue;

			AddLogEntry(cEntry);
		}

		public void AddLogEntry(LogEntry cEntry)
		{
			_listLogEntries.Add(cEntry);
			// The "u" format gives a sortable UTC stamp, taken when the entry is appended.
			_sbTextLog.AppendFormat("{0} - {1} : {2}{3}", DateTime.UtcNow.ToString("u"), cEntry.Type.ToString(), cEntry.Value, Environment.NewLine);
		}
	}
}
