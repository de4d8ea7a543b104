/*
 * Reads string values from HKLM and writes the two ATD flags. ReadRegistryValue first uses the
 * managed Registry API in the process's default view, then falls back to a P/Invoke read in the
 * 64-bit view. Writes go through a cached writable ATD key opened in the 64-bit view and happen
 * only when ExternalSettingsManager.ApplicationIsInstalled returns true. UninstallRegistrySettings
 * runs an elevated uninstaller and then clears both flags.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Resources;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Intel.AntiTheft.DiscoveryApp
{
    class RegistryProvider
    {
        /// <summary>
        /// These are the predefined Win32 handle values for the two hives, passed as the hive to
        /// RegOpenKeyEx.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);

        protected static RegistryProvider _sharedInstance = new RegistryProvider();

    /// <summary>
    /// Win32 access-mask bits for samDesired. WOW64_64Key and WOW64_32Key select a registry view
    /// whatever the process bitness; Read and Execute share one value, as in Win32.
    /// </summary>
    public enum RegSAM
    {
        QueryValue = 0x0001,
        SetValue = 0x0002,
        CreateSubKey = 0x0004,
        EnumerateSubKeys = 0x0008,
        Notify = 0x0010,
        CreateLink = 0x0020,
        WOW64_32Key = 0x0200,
        WOW64_64Key = 0x0100,
        WOW64_Res = 0x0300,
        Read = 0x20019,
        Write = 0x20006,
        Execute = 0x20019,
        AllAccess = 0xf003f
    }

        /// <summary>
        /// Cached writable ATD key, opened once by ATDRegistryKey and shared by every write; it is
        /// not closed anywhere shown.
        /// </summary>
        static Microsoft.Win32.RegistryKey _rkeyATD = null;

        [DllImport("advapi32.dll")]
        private static extern UInt32 RegOpenKeyEx(UIntPtr hKey, string lpSubKey, UInt32 ulOptions, int samDesired, out Int32 phkResult);

        [DllImport("advapi32.dll")]
        private static extern UInt32 RegCloseKey(Int32 hKey);

        /// <summary>
        /// lpcbData is in/out: the caller passes the buffer size in bytes and receives the size of
        /// the data.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern Int32 RegQueryValueEx(Int32 hKey, string lpValueName, Int32 lpReserved, ref UInt32 lpType, StringBuilder lpData, ref UInt32 lpcbData);

        public static RegistryProvider SharedInstance
        {
            get
            {
                return _sharedInstance;
            }
        }

        /// <summary>
        /// Uses the 64-bit registry view by default.
        /// </summary>
        public string GetRegKeyValue64(UIntPtr ptrHive, string strKeyName, string strPropertyName)
        {
            return GetRegKeyValue64(ptrHive, strKeyName, RegSAM.WOW64_64Key, strPropertyName);
        }

        /// <summary>
        /// The key is opened with QueryValue plus the view flag. A nonzero status, such as a
        /// missing key, returns null before any query. The handle is closed in finally only if it
        /// was opened.
        /// </summary>
        public string GetRegKeyValue64(UIntPtr ptrHive, string strKeyName, RegSAM i32or64key, string strPropertyName)
        {
            Int32 hKey = 0;
            string strValue = string.Empty;

            try
            {
                uint lResult = RegOpenKeyEx(ptrHive, strKeyName, 0, (int)RegSAM.QueryValue | (int)i32or64key, out hKey);
                if (lResult != 0)
                {
                    return null;
                }

                UInt32 pRegType = 0;
                // Default DllImport marshaling calls the ANSI entry point, so 1024 bytes fits the
                // 1024-character buffer.
                UInt32 pRegSize = 1024; // allow up to 1024 bytes for the value to return
                StringBuilder value = new StringBuilder(1024);

                RegQueryValueEx(hKey, strPropertyName, 0, ref pRegType, value, ref pRegSize);
                strValue = value.ToString();
            }
            catch (Exception e)
            {
                // After a logged exception, strValue is still the empty string and is returned.
                LoggingProvider.SharedInstance.AddErrorLogEntry(e);
            }
            finally
            {
                if (hKey != 0)
                    RegCloseKey(hKey);
            }

            return strValue;
        }

        public string ReadRegistryValue(string strRegistryPath, string strRegistryKey)
        {
            string strRegistryKeyValue = string.Empty;

            try
            {
                // A missing key makes the ?. chain yield null, which becomes the empty string; a
                // missing value returns the supplied empty default. Non-string values come back
                // through ToString, so a DWORD 1 reads as "1".
                strRegistryKeyValue = (Registry.LocalMachine.OpenSubKey(strRegistryPath)?.GetValue(strRegistryKey, string.Empty) ?? string.Empty).ToString();

                // try and read as 64bit also
                // we need this if we are avoiding reflection calls on a 64 bit system
                if (string.IsNullOrEmpty(strRegistryKeyValue))
                {
                    // This can return null when the key cannot be opened in the 64-bit view, so
                    // callers may receive null as well as an empty string.
                    strRegistryKeyValue = SharedInstance.GetRegKeyValue64(HKEY_LOCAL_MACHINE, strRegistryPath, strRegistryKey);
                }

            }
            catch (Exception e)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(e);
            }

            // Every read is logged, including empty or null results.
            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Read registry value at {0}:{1} as {2}", strRegistryPath, strRegistryKey, strRegistryKeyValue));

            return strRegistryKeyValue;
        }

        public void UninstallRegistrySettings()
        {
            try
            {
                // The uninstaller path is built by swapping the executable's file name inside the
                // CodeBase URI; LocalPath turns that file URI into a file-system path.
                Uri uSetupFileUri = new Uri(Assembly.GetExecutingAssembly().CodeBase.Replace("SeltaTec.exe", "SeltaTecIECUninstaller.exe"));
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Running uninstaller {0}", uSetupFileUri.LocalPath));

                ProcessStartInfo psiSetup = new ProcessStartInfo(uSetupFileUri.LocalPath);
                // The runas verb needs shell execution. If the user declines elevation,
                // Process.Start throws, the catch below logs it, and the flags are not cleared.
                psiSetup.UseShellExecute = true;
                psiSetup.Verb = "runas";

                // Execute uninstaller from cache folder
                Process pSetup = Process.Start(psiSetup);
                // Blocks until the uninstaller exits, so the flag writes that follow run after it.
                pSetup.WaitForExit();
                pSetup.Close();

                // Just attempt to clear the registry settings in case the uninstaller didn't do it
                SharedInstance.WriteATAvailableToRegistry(false);
                // Both writes do nothing unless ApplicationIsInstalled is true.
                SharedInstance.WriteATEnrolledToRegistry(false);

            }
            catch (Exception e)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(e);
            }
        }

        protected Microsoft.Win32.RegistryKey ATDRegistryKey()
        {
            // OpenSubKey returns null for a missing level, and the next dereference then throws;
            // WriteRegistryValue catches and logs that. The field stays null, so the next call
            // tries again.
            if (_rkeyATD == null)
            {
                // HKEY_LOCAL_MACHINE/SOFTWARE/Intel/ATD
                Microsoft.Win32.RegistryKey rkeyHLM = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                // Each level is opened writable because values are later set on the ATD key. The
                // walk goes through SOFTWARE, the vendor subkey, then ATD.
                Microsoft.Win32.RegistryKey rkeySW = rkeyHLM.OpenSubKey("SOFTWARE", true);
                Microsoft.Win32.RegistryKey rkeyIntel = rkeySW.OpenSubKey("Intel", true);
                _rkeyATD = rkeyIntel.OpenSubKey("ATD", true);
            }

            return _rkeyATD;
        }

        protected void WriteRegistryValue(string strRegistryKey, bool bValue)
        {
            try
            {
                Microsoft.Win32.RegistryKey rkeyATD = RegistryProvider.SharedInstance.ATDRegistryKey();
                // The bool is stored as DWORD 1 or 0.
                rkeyATD.SetValue(
                    strRegistryKey, 
                    bValue ? 1 : 0, 
                    Microsoft.Win32.RegistryValueKind.DWord);

                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Wrote registry value at {0} as {1}", strRegistryKey, bValue.ToString()));
            }
            catch (Exception e)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(e);
            }
        }

        /// <summary>
        /// Writes only when the app is configured as installed; otherwise the call does nothing.
        /// </summary>
        public void WriteATAvailableToRegistry(bool bValue)
        {
            if (ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                WriteRegistryValue("ATAvailable", bValue);
            }
        }

        public void WriteATEnrolledToRegistry(bool bValue)
        {
            if (ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
            {
                WriteRegistryValue("ATEnrolled", bValue);
            }
        }
    }
}
