/*
 * Reads and writes notifier state values under the ATD key below HKLM\SOFTWARE in the 64-bit
 * registry view, with one typed read and write method per value. Reads reopen the key read-only
 * each time and return an empty string on any failure, which the typed readers turn into null or
 * 0. Writes share one cached writable key held in a static field. Every read and every successful
 * write is logged through LoggingProvider, and failures are logged rather than thrown.
 */
using System;
using Microsoft.Win32;

namespace Intel.AntiTheft.DiscoveryApp.Notifier.IEC
{
    class RegistryProvider
    {
        protected static RegistryProvider _sharedInstance = new RegistryProvider();
        public static RegistryProvider SharedInstance
        {
            get
            {
                return _sharedInstance;
            }
        }

        // Read Operations

        protected string ReadRegistryValue(string strRegistryKey)
        {
            // Stays empty when any step below throws, so a failed read and a stored empty string
            // look the same to callers.
            string strValue = string.Empty;
            try
            {
                // The key chain is reopened read-only on every read and closed after it. A missing
                // key or value throws NullReferenceException, which is logged, and the result is an
                // empty string.
                RegistryKey rkRegistryRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey rkSoftware = rkRegistryRoot.OpenSubKey("SOFTWARE", false);
                RegistryKey rkIntel = rkSoftware.OpenSubKey("Intel", false);
                RegistryKey rkATD = rkIntel.OpenSubKey("ATD", false);
                // GetValue returns an object; ToString turns a DWORD written by the int writer
                // back into digits such as "3", which ReadIntRegistryValue can parse.
                strValue = rkATD.GetValue(strRegistryKey).ToString();
                rkATD.Close();
                rkIntel.Close();
                rkSoftware.Close();
                rkRegistryRoot.Close();
            }
            catch (Exception ex)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
            }
            // Logged for every read, including failed ones, where the value shows as empty.
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Read registry value at {0} as {1}", strRegistryKey, strValue));
            return strValue;
        }

        protected bool? ReadBoolRegistryValue(string strRegistryKey)
        {
            bool ? bValue = null;
            string strValue = ReadRegistryValue(strRegistryKey);
            try
            {
                // "1" and "0" are checked before bool.Parse, which accepts only true/false text;
                // anything else, including an empty string, leaves null and is not logged again.
                if (strValue == "1")
                    bValue = true;
                else if (strValue == "0")
                    bValue = false;
                else
                    bValue = bool.Parse(strValue);
            }
            catch { }
            return bValue;
        }

        protected int ReadIntRegistryValue(string strRegistryKey)
        {
            int iValue = 0;
            string strValue = ReadRegistryValue(strRegistryKey);
            try
            {
                // A missing or non-numeric value gives 0, the same as a stored 0.
                iValue = int.Parse(strValue);
            }
            catch { }
            return iValue;
        }

        protected DateTime ? ReadDateTimeRegistryValue(string strRegistryKey)
        {
            DateTime? dtValue = null;
            string strValue = ReadRegistryValue(strRegistryKey);
            try
            {
                // Parsing uses the current culture, matching the culture-dependent text written by
                // the DateTime writer; a value written under another culture may fail to parse and
                // give null.
                dtValue = DateTime.Parse(strValue);
            }
            catch { }
            return dtValue;
        }

        public bool? ReadATAvailableFromRegistry()
        {
            return ReadBoolRegistryValue("ATAvailable");
        }

        public bool? ReadATEnrolledFromRegistry()
        {
            return ReadBoolRegistryValue("ATEnrolled");
        }

        public int ReadBootsSinceInstallationFromRegistry()
        {
            return ReadIntRegistryValue("BootsSinceInstallation");
        }

        public DateTime? ReadNotification1LastNotifyDateTimeFromRegistry()
        {
            return ReadDateTimeRegistryValue("Notification1LastNotifyDateTime");
        }

        public int ReadNotification1CountFromRegistry()
        {
            return ReadIntRegistryValue("Notification1Count");
        }

        public DateTime? ReadNotification2LastNotifyDateTimeFromRegistry()
        {
            return ReadDateTimeRegistryValue("Notification2LastNotifyDateTime");
        }

        public int ReadNotification2CountFromRegistry()
        {
            return ReadIntRegistryValue("Notification2Count");
        }

        /// <summary>
        /// Writable key cached for the whole process and shared by all instances; it is opened once
        /// and not closed here.
        /// </summary>
        private static RegistryKey _rkeyATD = null;
        protected RegistryKey ATDRegistryKey()
        {
            // If the ATD key is missing, OpenSubKey returns null and the field stays null, so
            // SetValue throws in the caller, the error is logged, and the next write tries again;
            // lacking write access makes OpenSubKey throw, with the same logged result.
            if (_rkeyATD == null)
            {
                RegistryKey rkRegistryRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey rkSoftware = rkRegistryRoot.OpenSubKey("SOFTWARE", false);
                RegistryKey rkIntel = rkSoftware.OpenSubKey("Intel", false);
                _rkeyATD = rkIntel.OpenSubKey("ATD", true);
            }
            return _rkeyATD;
        }

        protected void WriteRegistryValue(string strRegistryKey, string strValue)
        {
            try
            {
                RegistryKey rkATD = ATDRegistryKey();
                // Stored as REG_SZ text.
                rkATD.SetValue(strRegistryKey, strValue, RegistryValueKind.String);
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Wrote registry value at {0} as {1}", strRegistryKey, strValue));
            }
            catch (Exception ex)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
            }
        }

        protected void WriteRegistryValue(string strRegistryKey, DateTime dtValue)
        {
            // DateTime.ToString() uses the current culture's general format, which drops
            // fractional seconds.
            WriteRegistryValue(strRegistryKey, dtValue.ToString());
        }

        protected void WriteRegistryValue(string strRegistryKey, int iValue)
        {
            try
            {
                RegistryKey rkATD = ATDRegistryKey();
                // Stored as a DWORD, unlike the string and DateTime writers.
                rkATD.SetValue(strRegistryKey, iValue, RegistryValueKind.DWord);
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Wrote registry value at {0} as {1}", strRegistryKey, iValue.ToString()));
            }
            catch (Exception ex)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
            }
        }

        /// <summary>
        /// Each public writer pairs with a reader of the same value name above.
        /// </summary>
        public void WriteBootsSinceInstallationToRegistry(int iValue)
        {
            WriteRegistryValue("BootsSinceInstallation", iValue);
        }

        public void WriteNotification1LastNotifyDateTimeToRegistry(DateTime dtValue)
        {
            WriteRegistryValue("Notification1LastNotifyDateTime", dtValue);
        }

        public void WriteNotification1CountToRegistry(int iValue)
        {
            WriteRegistryValue("Notification1Count", iValue);
        }

        public void WriteNotification2LastNotifyDateTimeToRegistry(DateTime dtValue)
        {
            WriteRegistryValue("Notification2LastNotifyDateTime", dtValue);
        }

        public void WriteNotification2CountToRegistry(int iValue)
        {
            WriteRegistryValue("Notification2Count", iValue);
        }
    }
}
