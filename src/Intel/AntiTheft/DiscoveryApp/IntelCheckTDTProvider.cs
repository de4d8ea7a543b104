using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Intel.AntiTheft.DiscoveryApp
{
    /// <summary>
    /// Provides methods for calling checktdt.dll
    /// </summary>
    class IntelCheckTDTProvider
    {
        #region CheckTDT Constants

        // Return values from GetTdtAvailability
        public const int CHKTDT_FAILURE = 0;            // Overall function failure; most likely an exeception of some type
        /// <summary>
        /// These values must match what the native library returns. ParseTDTAvailability treats
        /// only 1, 2 and 8 as capable.
        /// </summary>
        public const int CHKTDT_NOT_ENROLLED = 1;       // AT Enrolled failed but hardware is AT capable
        public const int CHKTDT_ENROLLED = 2;           // System reports AT is Enrolled
        public const int CHKTDT_NO_TDT = 3;             // No FW, System does NOT support AT
        public const int CHKTDT_SIMULATOR_ONLY = 4;     // System is AT Capable by Simulator only, but NOT enrolled: TDT Client v1.x, v2.x Simulator tool only
        public const int CHKTDT_NO_SMBIOS = 5;          // System has no SMBIOS tokens
        public const int CHKTDT_NO_ICLS = 6;            // Intel Client Logon SVC not installed
        public const int CHKTDT_ICLS_INSTALLED = 7;     // Intel Client Logon SVC is installed
        public const int CHKTDT_OSBR_ONLY = 8;          // System is AT Capable by OS Backup & Restore SVC Software, but NOT enrolled

        // CheckTDT TDT Client Version Enumeration values
        public enum TDT_CLIENT_VERSION : int
        {
            /// <summary>
            /// The int written by the library is cast straight to this enum, so a value outside
            /// this list still casts without error.
            /// </summary>
            TDT_CLIENT_VERSION_UNKNOWN = 0,
            TDT_CLIENT_VERSION_1 = 1,
            TDT_CLIENT_VERSION_2 = 2,
            TDT_CLIENT_VERSION_3 = 3,
            TDT_CLIENT_VERSION_4 = 4,
            TDT_CLIENT_VERSION_5 = 5,
            TDT_CLIENT_VERSION_MAX = 6
        };
        #endregion

        #region CheckTDT Structures
        /// <summary>
        /// An in-memory mirror of a dll based structure passed by the underlying method
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct _FW_VERSION
        {
            /// <summary>
            /// Field order and sizes must match the native structure: four 16-bit fields, 8 bytes
            /// in all, copied in and read back by CheckTDTAvailability.
            /// </summary>
            public Int16 Major;
            public Int16 Minor;
            public Int16 Hotfix;
            public Int16 Build;
        }

        /// <summary>
        /// An in-memory mirror of a dll based structure passed by the underlying method
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct TDT_Version_t
        {
            public Byte major;
            public Byte minor;
            public Byte subminor;
            public Byte build;
        }
        #endregion

        #region "Properties"


        /// <summary>
        /// Provides access to the singleton instance of the manager
        /// </summary>
        public static IntelCheckTDTProvider SharedInstance
        {
            get { return _sharedInstance; }
        }
        
        #endregion

        #region CheckTDT PInvoke Wrappers
        /// <summary>
        /// Wrapper for methods in checktdt.dll
        /// </summary>
        public static class CheckTDTWrapper
        {
            /// <summary>
            /// Retrieve the current status of Anti-Theft software
            /// </summary>
            /// <param name="pClientVersion">Version of the TDT Client</param>
            /// <param name="pFwVersion">Firmware version</param>
            /// <returns></returns>
            [DllImport("checktdt.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetTdtAvailabilityEx", ExactSpelling = true)]
            public static extern Int32 GetTdtAvailabilityEx([In]IntPtr pClientVersion, [In]IntPtr pFwVersion);

            /// <summary>
            /// Retrieves the version of the check tdt dll binary
            /// </summary>
            /// <param name="version">Version of checktdt.dll</param>
            /// <returns></returns>
            [DllImport("checktdt.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetCheckTdtVersion", ExactSpelling = true)]
            public static extern Int32 GetCheckTdtVersion([In]IntPtr version);

            /// <summary>
            /// Obtains the ISV ID from the TDT
            /// </summary>
            /// <param name="pISVID">The ISV ID</param>
            /// <returns></returns>
            [DllImport("checktdt.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetTdtIsvId", ExactSpelling = true)]
            public static extern Int32 GetTdtIsvId([In]IntPtr pISVID);
        }
        #endregion

        #region "Methods"

        /// <summary>
        /// Loads checktdt.dll; packaged as a resources stream in this assembly
        /// </summary>
        /// <returns>True when successfully loaded</returns>
        public bool LoadCheckTDTLibrary()
        {
            try
            {
                // An installed copy loads the DLL from beside the executable. Otherwise it is
                // extracted from the embedded resource.
                if (ExternalSettingsManager.SharedInstance.ApplicationIsInstalled())
                {
                    // Load installed checktdt
                    Uri resources = new Uri(
                        Path.Combine(
                            Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase),
                            "checktdt.dll"));

                    // CodeBase is a URI string, so the combined path is parsed as a Uri, and
                    // LocalPath turns it back into a file system path.
                    _ipCheckTDTDll = UnmanagedCodeWrapper.SharedInstance.LoadWin32Library(resources.LocalPath);
                }
                else
                {
                    // Load debug checktdt
                    _ipCheckTDTDll = UnmanagedCodeWrapper.SharedInstance.LoadWin32LibraryFromResource(new Uri("/SeltaTec;component/Resources/checktdt.dll", UriKind.Relative), "checktdt.dll");

                }

                // A zero handle means the load failed without throwing. The CheckTDTWrapper calls
                // bind by the module name "checktdt.dll", so this load must happen before them.
                return _ipCheckTDTDll != IntPtr.Zero;
            }
            catch (Exception ex)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
            }

            // Reached only after an exception has been logged.
            return false;
        }

        /// <summary>
        /// Frees check tdt from memory
        /// </summary>
        /// <returns>Always false</returns>
        public bool FreeCheckTDTLibrary()
        {
            try
            {
                // If the library has been loaded, frees it
                if (_ipCheckTDTDll != IntPtr.Zero)
                {
                    // Free library
                    UnmanagedCodeWrapper.SharedInstance.FreeWin32Library(_ipCheckTDTDll);

                    // Reset pointer
                    _ipCheckTDTDll = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
            }

            return false;
        }

        /// <summary>
        /// Checks TDT using the KCS protocol to determine if the system is AT Enrolled
        /// </summary>
        /// <param name="iStatus">Status based on CheckTDT documentation at the top of this file</param>
        /// <param name="iVersion">Version of the TDT Client</param>
        /// <param name="fwVersion">Firmware version of the TDT client</param>
        /// <returns>True indicates check tdt was successfully ran</returns>
        public bool CheckTDTAvailability(out int iStatus, out TDT_CLIENT_VERSION iVersion, out _FW_VERSION fwVersion)
        {
            // Stays false if the call throws or returns CHKTDT_FAILURE.
            bool result = false;

            // Set out parameters to defaults
            iStatus = CHKTDT_FAILURE;
            // Defaults are assigned first, so callers see FAILURE, UNKNOWN and a zeroed version
            // when an exception cuts the call short.
            iVersion = TDT_CLIENT_VERSION.TDT_CLIENT_VERSION_UNKNOWN;
            fwVersion = new _FW_VERSION();

            // Get AT availability and parse results
            IntPtr pVersion = IntPtr.Zero;
            IntPtr pFWVersion = IntPtr.Zero;
            try
            {
                // Pin TDT client version
                pVersion = Marshal.AllocHGlobal(Marshal.SizeOf((int)iVersion));
                // The buffer is in/out: the current version (4 bytes) is written in, and the
                // library may overwrite it.
                Marshal.WriteInt32(pVersion, (Int32)iVersion);

                // Pin FW version
                pFWVersion = Marshal.AllocHGlobal(Marshal.SizeOf(fwVersion));
                // A zeroed structure is copied in, so the library receives a defined buffer of the
                // native size.
                Marshal.StructureToPtr(fwVersion, pFWVersion, true);

                // Invoke check tdt
                iStatus = CheckTDTWrapper.GetTdtAvailabilityEx(pVersion, pFWVersion);

                // Obtain updated version and FW back from unmanaged memory
                iVersion = (TDT_CLIENT_VERSION)Marshal.ReadInt32(pVersion);
                // Both values are read back only after the call, because the library writes its
                // results into these buffers.
                fwVersion = (_FW_VERSION)Marshal.PtrToStructure(pFWVersion, typeof(_FW_VERSION));

                // Determine result; CheckTDT returns 1, 2, 3, etc on sucess, 0 on failure
                result = iStatus != CHKTDT_FAILURE;
            }
            catch (Exception ex)
            {
                // Out values keep whatever was assigned before the throw. For example, iStatus may
                // already hold the library's code if the read-back failed.
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
            }
            finally
            {
                // Unpin memory
                if (pVersion != IntPtr.Zero)
                {
                    // Memory from AllocHGlobal is not collected by the garbage collector, so both
                    // buffers are freed on every path.
                    Marshal.FreeHGlobal(pVersion);
                    pVersion = IntPtr.Zero;
                }
                if (pFWVersion != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pFWVersion);
                    pFWVersion = IntPtr.Zero;

                }
            }
            return result;
        }

        /// <summary>
        /// Parses the CheckTDT status into relevant booleans for simple logic
        /// </summary>
        /// <param name="iStatus">Status from CheckTDT</param>
        /// <param name="iVersion">Version of TDT Client</param>
        /// <param name="bATCapable">True indicates AT Capable</param>
        /// <param name="bATEnrolled">True indicates AT Enrolled</param>
        public void ParseTDTAvailability(int iStatus, TDT_CLIENT_VERSION iVersion, out bool bATCapable, out bool bATEnrolled, out bool bOSBROnly)
        {
            // Default result
            bOSBROnly = iStatus == CHKTDT_OSBR_ONLY;

            // Determine state of AT from iStatus
            if (iStatus == CHKTDT_ENROLLED)
            {
                // System is enrolled - therefore its capable
                bATCapable = true;
                // Only status 2 reports enrollment, and it does so regardless of client version.
                bATEnrolled = true;
            }
            else if (iStatus == CHKTDT_NOT_ENROLLED ||
                     iStatus == CHKTDT_OSBR_ONLY)
            {
                // Client versions 1 and 2 are simulator-only, so status 1 or 8 does not count as
                // capable for them. bOSBROnly is still true for status 8.
                if (iVersion == TDT_CLIENT_VERSION.TDT_CLIENT_VERSION_1 ||
                   iVersion == TDT_CLIENT_VERSION.TDT_CLIENT_VERSION_2)
                {
                    // Version 1 and 2 are only simulator so its not capable or enrolled
                    bATCapable = false;
                    bATEnrolled = false;
                }
                else
                {
                    // If not enrolled, then assume capable
                    bATCapable = true;
                    bATEnrolled = false;
                }
            }
            else
            {
                // All other codes indicate not enrolled and not capable
                bATCapable = false;
                // Covers 0 and 3 to 7, plus any code outside the defined list.
                bATEnrolled = false;
            }
        }

        /// <summary>
        /// Gets the version of check tdt as a string
        /// </summary>
        /// <returns></returns>
        public string GetCheckTDTVersion()
        {
            // Create struct for version result
            TDT_Version_t version = new TDT_Version_t();

            // Get unmanaged heap memory
            IntPtr ipVersion = IntPtr.Zero;
            try
            {
                // Write version to memory
                ipVersion = Marshal.AllocHGlobal(Marshal.SizeOf(version));
                // The return code of GetCheckTdtVersion is not inspected; whatever the library
                // leaves in the buffer is formatted.
                Marshal.StructureToPtr(version, ipVersion, true);

                // Invoke method
                CheckTDTWrapper.GetCheckTdtVersion(ipVersion);

                // Get result back
                version = (TDT_Version_t)Marshal.PtrToStructure(ipVersion, typeof(TDT_Version_t));
            }
            catch (Exception ex)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
            }
            finally
            {
                // Unpin memory
                if (ipVersion != IntPtr.Zero)
                {
                    // Free mem
                    Marshal.FreeHGlobal(ipVersion);

                    // Reset ptr
                    ipVersion = IntPtr.Zero;
                }
            }

            return string.Format("{0}.{1}.{2}.{3}", version.major, version.minor, version.subminor, version.build);
        }

        /// <summary>
        /// Gets the ISVID from check TDT
        /// </summary>
        /// <param name="iISVID">ISVID from BIOS</param>
        /// <returns>True indicates success</returns>
        public bool GetTDTISV(out UInt32 iISVID)
        {
            bool result = false;

            // Set defaults
            iISVID = 0;

            // Get unmanaged heap memory
            IntPtr ipISVID = IntPtr.Zero;
            try
            {
                // Pin iISVID in memory
                ipISVID = Marshal.AllocHGlobal(sizeof(UInt32));
                // The buffer is zeroed, but it is read back only on success.
                Marshal.WriteInt32(ipISVID, 0);

                // Call wrapper method to call unmanaged method
                int iStatus = CheckTDTWrapper.GetTdtIsvId(ipISVID);
                // Unlike GetTdtAvailabilityEx, here 0 means success. The value is read as a signed
                // Int32 and cast unchecked, so -1 becomes 4294967295.
                if (iStatus == 0)
                {
                    // Get new memory and convert to struct
                    iISVID = (UInt32)Marshal.ReadInt32(ipISVID);

                    // Set result
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
            }
            finally
            {
                // Unpin memory
                if (ipISVID != IntPtr.Zero)
                {
                    // Free mem
                    Marshal.FreeHGlobal(ipISVID);

                    // Reset ptr
                    ipISVID = IntPtr.Zero;
                }
            }

            return result;
        }

        #endregion

        #region "Private Fields"

        /// <summary>
        /// Stores the singleton instance of the class
        /// </summary>
        protected static IntelCheckTDTProvider _sharedInstance = new IntelCheckTDTProvider();

        /// <summary>
        /// Stores the IntPtr returned from load library in checktdt.dll
        /// </summary>
        protected static IntPtr _ipCheckTDTDll = IntPtr.Zero;

        #endregion
    }
}
