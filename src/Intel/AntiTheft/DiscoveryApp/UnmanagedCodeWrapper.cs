/*
 * Wraps Win32 and COM-interop work for the app. Native DLLs and managed assemblies are extracted
 * from WPF resources into the temp folder and loaded, and only the native copies are recorded in a
 * static list so that CleanUpTempFiles can delete them later. Other methods find the common Start
 * Menu folders, shorten paths, and read .lnk shortcuts by reflecting over the IWshRuntimeLibrary
 * interop assembly. ResolveShortcut loads that assembly once, from disk or from resources
 * depending on ExternalSettingsManager.ApplicationIsInstalled. ShowAndActivateWindow brings a
 * window to the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;

namespace Intel.AntiTheft.DiscoveryApp
{
    class UnmanagedCodeWrapper
    {
        protected static UnmanagedCodeWrapper _sharedInstance = new UnmanagedCodeWrapper();

        /// <summary>
        /// Cached interop assembly, loaded by the first ResolveShortcut call that finds an existing
        /// file; while it stays null, each such call tries again.
        /// </summary>
        protected Assembly IWshRuntimeLibraryAssembly;

        /// <summary>
        /// Static and shared across the process. Only LoadWin32LibraryFromResource adds to it; the
        /// assembly copy from LoadAssemblyFromResource is never recorded.
        /// </summary>
        protected static List<string> _cTempFiles = new List<string>();

        /// <summary>
        /// Capacity used for the path buffers handed to the shell and kernel path calls.
        /// </summary>
        private const int MAX_PATH = 260;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string dllFilePath);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        // Set to foreground
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        // ShowWindow commands
        private static int SW_SHOW = 5;
        /// <summary>
        /// Win32 ShowWindow command codes used by ShowAndActivateWindow.
        /// </summary>
        private static int SW_MINIMIZE = 6;
        private static int SW_RESTORE = 9;

        [DllImport("User32")]
        private static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        /// <summary>
        /// CSIDL folder identifiers passed to SHGetSpecialFolderPath.
        /// </summary>
        private static int CSIDL_COMMON_STARTMENU = 0x0016;  // All Users\Start Menu
        private static int CSIDL_COMMON_PROGRAMS = 0x0017;   // All Users\Start Menu\Programs

        // Used to get Start Menu Folder Path
        [DllImport("shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        [DllImport("kernel32")]
        private static extern int GetShortPathName(
           string lpszLongPath,
        [Out]
           StringBuilder lpszShortPath,
        int bufSize
        );

        [DllImport("kernel32")]
        private static extern int GetLongPathName(
            string lpszShortPath,
        [Out]
            StringBuilder lpszLongPath,
        int bufSize
        );

        public static UnmanagedCodeWrapper SharedInstance
        {
            get
            { 
                return _sharedInstance; 
            }
        }

        /// <summary>
        /// Never returns a zero handle: a failed load throws ApplicationException carrying the
        /// Win32 error code.
        /// </summary>
        public IntPtr LoadWin32Library(string strDllFilePath)
        {
            IntPtr hModule = LoadLibrary(strDllFilePath);

            if (hModule == IntPtr.Zero)
            {
                int nLastError = Marshal.GetLastWin32Error();
                throw new ApplicationException(string.Format("Can't load {0}. Error {1}", strDllFilePath, nLastError));
            }

            return hModule;
        }

        /// <summary>
        /// Returns false without calling FreeLibrary for a zero handle; otherwise it returns
        /// FreeLibrary's result.
        /// </summary>
        public bool FreeWin32Library(IntPtr hModule)
        {
            if (hModule != IntPtr.Zero)
            {
                return FreeLibrary(hModule);
            }

            return false;
        }

        public IntPtr LoadWin32LibraryFromResource(Uri uriResource, string strDllName)
        {
            try
            {
                StreamResourceInfo rs = System.Windows.Application.GetResourceStream(uriResource);

                if (rs.Stream.Length > 0)
                {
                    // Create temporary file
                    string strTempFileName = Path.Combine(Path.GetTempPath(), strDllName);
                    // FileMode.Create overwrites any file of the same name, so repeated calls with
                    // one strDllName reuse that path.
                    FileStream fs = File.Open(strTempFileName, FileMode.Create, FileAccess.Write, FileShare.Delete);
                    BinaryWriter bw = new BinaryWriter(fs);

                    // The whole resource is read into an array sized to the stream length in a
                    // single Read call.
                    byte[] ba = new byte[rs.Stream.Length];
                    rs.Stream.Read(ba, 0, ba.Length);
                    bw.Write(ba);
                    bw.Close();
                    fs.Close();

                    // Add temp file to cleanup list
                    _cTempFiles.Add(strTempFileName);

                    // The file was recorded for cleanup before loading, so it stays in the list
                    // even if LoadLibrary fails.
                    LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Created temp file {0}", strTempFileName));

                    // Load Dll at temporary location
                    return LoadWin32Library(strTempFileName);
                }
                else
                {
                    // Exceptions raised here, including load failures from LoadWin32Library, are
                    // caught below, so callers must check for IntPtr.Zero rather than catch.
                    throw new Exception(string.Format("Can't read data from {0}", uriResource.ToString()));
                }
            }
            catch (Exception e)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(e);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Uses the same extraction as LoadWin32LibraryFromResource but loads a managed assembly
        /// with Assembly.LoadFrom and returns null on any failure. The temp file is not recorded
        /// for cleanup.
        /// </summary>
        public Assembly LoadAssemblyFromResource(Uri uriResource, string strDllName)
        {
            try
            {
                StreamResourceInfo rs = System.Windows.Application.GetResourceStream(uriResource);

                if (rs.Stream.Length > 0)
                {
                    // Create temporary file
                    string strTempFileName = Path.Combine(Path.GetTempPath(), strDllName);
                    FileStream fs = File.Open(strTempFileName, FileMode.Create, FileAccess.Write, FileShare.Delete);
                    BinaryWriter bw = new BinaryWriter(fs);

                    byte[] ba = new byte[rs.Stream.Length];
                    rs.Stream.Read(ba, 0, ba.Length);
                    bw.Write(ba);
                    bw.Close();
                    fs.Close();

                    LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Created temp file {0}", strTempFileName));

                    // Load Dll at temporary location
                    return Assembly.LoadFrom(strTempFileName);
                }
                else
                {
                    throw new Exception(string.Format("Can't read data from {0}", uriResource.ToString()));
                }
            }
            catch (Exception e)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(e);
            }

            return null;
        }

        public void CleanUpTempFiles()
        {
            try
            {
                // An exception ends the loop and skips Clear, so the list keeps every entry,
                // including those already deleted.
                foreach (string strTempFile in _cTempFiles)
                {
                    File.SetAttributes(strTempFile, FileAttributes.Normal);  // we set it to normal first to remove the ReadOnly flag from the resource we pulled
                    File.Delete(strTempFile);
                }

                _cTempFiles.Clear();
            }
            catch (Exception e)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(e);
            }
        }

        /// <summary>
        /// The returned bool is not checked; the method returns whatever text the MAX_PATH buffer
        /// holds.
        /// </summary>
        public string GetCommonStartMenuFolderPath()
        {
            StringBuilder sbStartMenuPath = new StringBuilder(MAX_PATH);
            SHGetSpecialFolderPath(IntPtr.Zero, sbStartMenuPath, CSIDL_COMMON_STARTMENU, false);
            return sbStartMenuPath.ToString();
        }

        public string GetCommonStartMenuProgramsFolderPath()
        {
            StringBuilder sbStartMenuPath = new StringBuilder(MAX_PATH);
            SHGetSpecialFolderPath(IntPtr.Zero, sbStartMenuPath, CSIDL_COMMON_PROGRAMS, false);
            return sbStartMenuPath.ToString();
        }

        public string GetShortPathFromLongPath(string strLongPath)
        {
            StringBuilder sbPath = new StringBuilder(MAX_PATH);
            // The buffer's capacity is passed as the size limit for the short 8.3 form of the
            // path.
            GetShortPathName(strLongPath, sbPath, sbPath.Capacity);

            return sbPath.ToString();
        }

        /// <summary>
        /// Returns true only when the shortcut file exists and its fields were read. On false,
        /// strTargetPath is the input path and the other outputs are empty unless an exception came
        /// after they were set.
        /// </summary>
        public bool ResolveShortcut(string strShortcutPath, out string strTargetPath, out string strWorkingDirectory, out string strArguments)
        {
            bool bResult = false;
            strTargetPath = strShortcutPath;
            strWorkingDirectory = string.Empty;
            strArguments = string.Empty;

            LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("ResolveShortcut({0})", strShortcutPath));

            try
            {
                if (File.Exists(strShortcutPath))
                {
                    if (IWshRuntimeLibraryAssembly == null)
                    {
                        //the dll has to be at startup in the installed environment for the lnk to resolve (ie 32 bit)
                        if (ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
                        {
                            // When installed, the interop DLL is loaded from beside the
                            // executable, turning the CodeBase URI into a local path.
                            Uri uAssemblyUri = new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), "Interop.IWshRuntimeLibrary.dll"));
                            IWshRuntimeLibraryAssembly = Assembly.LoadFrom(uAssemblyUri.LocalPath);
                        }
                        else
                        {
                            // Otherwise it is extracted from the embedded resource to the temp
                            // folder through LoadAssemblyFromResource, which returns null on
                            // failure.
                            IWshRuntimeLibraryAssembly = LoadAssemblyFromResource(new Uri(@"/SeltaTec;component/Resources/Interop.IWshRuntimeLibrary.dll", UriKind.Relative), "Interop.IWshRuntimeLibrary.dll");
                        }

                        if (IWshRuntimeLibraryAssembly != null)
                        {
                            AppDomain.CurrentDomain.Load(IWshRuntimeLibraryAssembly.GetName());
                        }
                    }

                    if (IWshRuntimeLibraryAssembly == null)
                    {
                        throw new Exception("Unable to load Interop.IWshRuntimeLibrary.dll");
                    }

                    // With throwOnError true, a missing type throws, and the outer catch turns
                    // that into a false result.
                    Type wshShell = IWshRuntimeLibraryAssembly.GetType("IWshRuntimeLibrary.WshShellClass", true, true);
                    object wshObject = Activator.CreateInstance(wshShell);

                    Type shortcutType = IWshRuntimeLibraryAssembly.GetType("IWshRuntimeLibrary.IWshShortcut", true, true);

                    MethodInfo createShortcutMethodInfo = wshShell.GetMethod("CreateShortcut");
                    // CreateShortcut on an existing .lnk path returns an object that already holds
                    // its stored target, working directory and arguments.
                    object shortcutObject = createShortcutMethodInfo.Invoke(wshObject, new object[] { strShortcutPath });

                    PropertyInfo targetPathPropertyInfo = shortcutType.GetProperty("TargetPath");
                    strTargetPath = targetPathPropertyInfo.GetValue(shortcutObject, null) as string;

                    PropertyInfo workingDirectoryPropertyInfo = shortcutType.GetProperty("WorkingDirectory");
                    strWorkingDirectory = workingDirectoryPropertyInfo.GetValue(shortcutObject, null) as string;

                    PropertyInfo argumentsPropertyInfo = shortcutType.GetProperty("Arguments");
                    strArguments = argumentsPropertyInfo.GetValue(shortcutObject, null) as string;

                    // a 32 bit process may get the (x86) program files path for a target that lives in the 64 bit one
                    if (!File.Exists(strTargetPath))
                    {
                        // For example, "C:\Program Files (x86)\App\a.exe" becomes "C:\Program
                        // Files\App\a.exe". The replacement is not checked again for existence.
                        strTargetPath = strTargetPath.Replace(" (x86)", "");
                    }

                    LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, string.Format("Resolved shortcut {0} to {1}", strShortcutPath, strTargetPath));
                    bResult = true;

                }
            }
            catch (Exception e)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(e);
            }

            return bResult;
        }

        /// <summary>
        /// Brings hWnd to the foreground and shows it, then minimizes and restores it; SW_RESTORE
        /// activates the window and returns it to its normal size and position.
        /// </summary>
        public void ShowAndActivateWindow(IntPtr hWnd)
        {
            SetForegroundWindow(hWnd);
            ShowWindow(hWnd, SW_SHOW);

            // Annoying that we need to do this twice
            ShowWindow(hWnd, SW_MINIMIZE);
            ShowWindow(hWnd, SW_RESTORE);
        }
    }
}
