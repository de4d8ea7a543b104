/*
 * Describes one anti-theft software package by where its file should live and what registry value
 * it should have, checks whether that package is installed, and builds a Process to launch it.
 * FindATServiceSoftware runs the file check first and the registry check only if the file is
 * found. The file check expands path macros and any folder wildcard, and stores the folder it
 * resolved in MatchedSoftwarePath. InitializeProcessFromProfile later uses that folder as the
 * working directory, so detection should run before a process is built. Both checks write their
 * outcome to the shared LoggingProvider.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;

using Microsoft.Win32;

namespace Intel.AntiTheft.DiscoveryApp
{
    class ISVATSoftwareProfile
    {
        public string Description { get; set; }
        public int Version { get; set; }
        
        public ISVATSoftwareProfileType SoftwareType { get; set; }
        public ISVATSoftwareProfileExecutionType SoftwareExecutionType { get; set; }

        public String SoftwarePath { get; set; }
        public String SoftwareArguments { get; set; }
        /// <summary>
        /// Set only by DoesFileExistInFolder when the file is found, to the folder of the resolved
        /// file, with any wildcard already replaced; nothing here clears it.
        /// </summary>
        public String MatchedSoftwarePath { get; set; }
        public String SoftwareFileName { get; set; }

        public String Uri { get; set; }
        public String TechnicalSupportUri { get; set; }

        public String RegistryPath { get; set; }
        public String RegistryKey { get; set; }
        /// <summary>
        /// Passed to Regex.IsMatch without anchors, so a match anywhere in the value counts unless
        /// the pattern itself uses ^ and $.
        /// </summary>
        public String RegistryValueRegEx { get; set; }

        public AntiTheftSoftwareProviderBase Provider { get; set; }

        public ISVATSoftwareProfile(AntiTheftSoftwareProviderBase cCreator)
        {
            Provider = cCreator;
        }

        /// <summary>
        /// Only the four execution types listed below are checked; any other type returns false
        /// without touching disk or registry.
        /// </summary>
        public bool FindATServiceSoftware()
        {
            bool boolFoundSupportedAntiTheftSoftware = false;

            switch (SoftwareExecutionType)
            {
                case ISVATSoftwareProfileExecutionType.DirectExe:
                case ISVATSoftwareProfileExecutionType.LauncherExe:
                case ISVATSoftwareProfileExecutionType.SymbolicLink:
                case ISVATSoftwareProfileExecutionType.WebLinkLocalVerify:
                    // The && skips the registry check when the file is missing, so only profiles
                    // that pass both checks log their Description.
                    boolFoundSupportedAntiTheftSoftware = (DoesFileExistInFolder() && DoesRegistryEntryMatch());

                    if (boolFoundSupportedAntiTheftSoftware)
                    {
                        LoggingProvider.SharedInstance.AddLogEntry(Provider.LogEntryType, this.Description);
                    };
                    
                    break;
                default:
                    break;
            };

            return boolFoundSupportedAntiTheftSoftware;
        }

        /// <summary>
        /// Returns false without logging when SoftwarePath or SoftwareFileName is empty.
        /// </summary>
        protected bool DoesFileExistInFolder()
        {
            bool boolSoftwareFileExists = false;

            if (!String.IsNullOrEmpty(SoftwarePath) &&
                !String.IsNullOrEmpty(SoftwareFileName))
            {
                String strFullPath = ConvertRelativePathsToAbsolute(Path.Combine(SoftwarePath, SoftwareFileName));
                // Only the text before the first '*' is used as the parent folder, and only the
                // text after it is appended to a chosen subfolder.
                if (strFullPath.IndexOf("*") != -1)
                {
                    String[] strComps = strFullPath.Split(new Char[] { '*' });
                    if (strComps.Length > 0)
                    {
                        if (Directory.Exists(strComps[0]))
                        {
                            String[] strChoices = Directory.GetDirectories(strComps[0]);
                            if (strChoices.Length > 0)
                            {
                                // Sorting and then reversing gives descending string order, not
                                // numeric order: subfolders 1.10 and 1.2 end up as 1.2 then 1.10,
                                // so 1.2 is picked.
                                Array.Sort(strChoices);
                                Array.Reverse(strChoices);

                                Int32 iMatchNum = 0;
                                foreach (String strCandidate in strChoices)
                                {
                                    // search for period as only presence of period signifies path of interest
                                    if (strCandidate.Contains('.'))
                                    {
                                        LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, String.Format("Matched wildcard to {0}", strCandidate));
                                        // Only the first qualifying candidate replaces the path;
                                        // later ones are still logged as matches.
                                        if (iMatchNum++
                                            == 0)
                                        {
                                            // For a pattern like ...\Vendor\*\app.exe, strComps[1]
                                            // is "\app.exe" and the result is the candidate folder
                                            // plus "app.exe".
                                            strFullPath = Path.Combine(strCandidate, strComps[1].Substring(1));  // ignore '\'
                                        }
                                    }
                                }
                            }
                            else
                            {
                                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, String.Format("Wildcard replacement failed for {0}", strFullPath));
                            }
                        }
                    }
                }

                // If no candidate replaced the wildcard, the path still holds '*', and FileInfo
                // either reports it missing or throws; the catch leaves the result false.
                try
                {
                    FileInfo info = new FileInfo(strFullPath);
                    boolSoftwareFileExists = info.Exists;
                    if (boolSoftwareFileExists)
                    {
                        MatchedSoftwarePath = Path.GetDirectoryName(strFullPath);
                    }
                }
                catch
                {
                    LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, String.Format("Error checking for {0}", strFullPath));
                }
                if (boolSoftwareFileExists)
                {
                    LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, String.Format("Found {0}", strFullPath));
                }
                else
                {
                    LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, String.Format("Didn't find {0}", strFullPath));
                };
            };

            return boolSoftwareFileExists;
        }

        /// <summary>
        /// Returns true when any of RegistryPath, RegistryKey or RegistryValueRegEx is empty, so
        /// such profiles depend on the file check alone.
        /// </summary>
        protected bool DoesRegistryEntryMatch()
        {
            bool boolRegistryMatch = false;

            if (!String.IsNullOrEmpty(RegistryPath) &&
                !String.IsNullOrEmpty(RegistryKey) &&
                !String.IsNullOrEmpty(RegistryValueRegEx))
            {
                try
                {
                    // A missing subkey gives null from OpenSubKey and a missing value gives the
                    // empty default, so both end up as an empty string. ToString turns non-string
                    // data into text, e.g. a DWORD of 5 becomes "5".
                    string strKeyValue = (Registry.LocalMachine.OpenSubKey(RegistryPath)?.GetValue(RegistryKey, string.Empty) ?? string.Empty).ToString();

                    // An empty result from the first read is retried through RegistryProvider's
                    // GetRegKeyValue64 under HKEY_LOCAL_MACHINE.
                    if (String.IsNullOrEmpty(strKeyValue))
                    {
                        strKeyValue = RegistryProvider.SharedInstance.GetRegKeyValue64(RegistryProvider.HKEY_LOCAL_MACHINE, RegistryPath, RegistryKey);
                    }

                    // A value that is still empty leaves the result false and writes no log entry.
                    if (!String.IsNullOrEmpty(strKeyValue))
                    {
                        boolRegistryMatch = Regex.IsMatch(strKeyValue, RegistryValueRegEx, RegexOptions.None);
                        LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational,
                            String.Format("Registry value at {0} was {1}, match to {2} was {3}",
                                Path.Combine(RegistryPath, RegistryKey),
                                strKeyValue,
                                RegistryValueRegEx,
                                boolRegistryMatch.ToString()));
                    }
                }
                catch (Exception exc)
                {
                    LoggingProvider.SharedInstance.AddErrorLogEntry(exc);
                }
            }
            else
            {
                boolRegistryMatch = true;
            }

            return boolRegistryMatch;
        }

        /// <summary>
        /// Lazily filled cache of the common Start Menu Programs folder, shared by all profiles; it
        /// is queried again while it remains empty.
        /// </summary>
        protected static String _strCommonStartMenuProgramsFolderPath = String.Empty;
        /// <summary>
        /// Replaces the macros %ProgramFiles(x86)%, %ProgramFiles%, %SystemDirectory% and
        /// %CommonStartMenuPrograms% with machine paths. The matching is case-sensitive, and any
        /// other text is returned unchanged.
        /// </summary>
        public static String ConvertRelativePathsToAbsolute(String strPath)
        {
            // When ProgramFiles(x86) is not defined, the macro falls back to ProgramFiles.
            String strSystemProgramFilesMacroReplacement = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            if (String.IsNullOrEmpty(strSystemProgramFilesMacroReplacement))
            {
                strSystemProgramFilesMacroReplacement = Environment.GetEnvironmentVariable("ProgramFiles");
            }
            // %ProgramFiles% prefers ProgramW6432, and falls back to ProgramFiles when that is not
            // defined.
            String strSixtyFourBitProgramFilesMacroReplacement = Environment.GetEnvironmentVariable("ProgramW6432");
            if (String.IsNullOrEmpty(strSixtyFourBitProgramFilesMacroReplacement))
            {
                strSixtyFourBitProgramFilesMacroReplacement = Environment.GetEnvironmentVariable("ProgramFiles");
            }

            strPath = strPath.Replace("%ProgramFiles(x86)%", strSystemProgramFilesMacroReplacement);
            strPath = strPath.Replace("%ProgramFiles%", strSixtyFourBitProgramFilesMacroReplacement);

            string strSystemDirectory = Environment.SystemDirectory;
            strPath = strPath.Replace("%SystemDirectory%", strSystemDirectory);

            if (String.IsNullOrEmpty(_strCommonStartMenuProgramsFolderPath))
            {
                _strCommonStartMenuProgramsFolderPath = UnmanagedCodeWrapper.SharedInstance.GetCommonStartMenuProgramsFolderPath();
            }

            strPath = strPath.Replace("%CommonStartMenuPrograms%", _strCommonStartMenuProgramsFolderPath);

            return strPath;
        }

        /// <summary>
        /// Returns a configured but unstarted Process, or null after logging any failure. It also
        /// changes the current directory of this whole process.
        /// </summary>
        public Process InitializeProcessFromProfile()
        {
            Process processExe = null;
            try
            {
                switch (SoftwareExecutionType)
                {
                    case ISVATSoftwareProfileExecutionType.DirectExe:
                    case ISVATSoftwareProfileExecutionType.LauncherExe:
                        processExe = new Process();
                        // Prefers the folder found by a prior DoesFileExistInFolder. Otherwise it
                        // expands SoftwarePath, and any '*' in it stays unresolved.
                        if (String.IsNullOrEmpty(MatchedSoftwarePath))
                        {
                            processExe.StartInfo.WorkingDirectory = ConvertRelativePathsToAbsolute(SoftwarePath);
                        }
                        else
                        {
                            processExe.StartInfo.WorkingDirectory = MatchedSoftwarePath;
                        }
                        processExe.StartInfo.FileName = SoftwareFileName;
                        if (!String.IsNullOrEmpty(SoftwareArguments))
                        {
                            processExe.StartInfo.Arguments = SoftwareArguments;
                        };
                        processExe.StartInfo.UseShellExecute = false;
                        // With UseShellExecute false, the bare FileName is not looked up in
                        // WorkingDirectory, so the current directory is switched to that folder as
                        // well.
                        Directory.SetCurrentDirectory(processExe.StartInfo.WorkingDirectory);
                        break;
                    case ISVATSoftwareProfileExecutionType.SymbolicLink:
                        {
                            // The shortcut file is SoftwarePath plus SoftwareFileName. Its
                            // resolved target supplies both the folder and the executable name,
                            // and the arguments come from the shortcut.
                            String strPathToLink = Path.Combine(ConvertRelativePathsToAbsolute(SoftwarePath), SoftwareFileName);
                            String strTargetPath = String.Empty;
                            String strWorkingDirectory = String.Empty;
                            String strArguments = String.Empty;

                            UnmanagedCodeWrapper.SharedInstance.ResolveShortcut(
                                strPathToLink,
                                out strTargetPath,
                                out strWorkingDirectory,
                                out strArguments
                                );

                            processExe = new Process();
                            processExe.StartInfo.WorkingDirectory = Path.GetDirectoryName(strTargetPath);
                            processExe.StartInfo.FileName = Path.GetFileName(strTargetPath);
                            processExe.StartInfo.Arguments = strArguments;
                            processExe.StartInfo.UseShellExecute = false;
                            Directory.SetCurrentDirectory(processExe.StartInfo.WorkingDirectory);
                        }
                        break;
                    default:
                        // WebLinkLocalVerify and any other type reach this throw. The catch below
                        // logs it and returns null.
                        throw new Exception(String.Format("Can't create process for {0}", SoftwareExecutionType));
                }
            }
            catch (Exception exc)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(exc);
                return null;
            }

            if (processExe != null)
            {
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, String.Format("Initializing new process {0} in {1} with {2}", processExe.StartInfo.FileName, processExe.StartInfo.WorkingDirectory, processExe.StartInfo.Arguments));
            }

            return processExe;
        }
    }
}
