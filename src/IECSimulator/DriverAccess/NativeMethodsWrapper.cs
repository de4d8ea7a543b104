/*
 * Thin instance wrapper over the NativeMethods P/Invoke calls, so that callers such as
 * DriverWrapper receive it through INativeMethodsWrapper and another implementation can take its
 * place.
 */
namespace IECSimulator.DriverAccess
{
    using System;
    using System.Runtime.InteropServices;

    public class NativeMethodsWrapper : INativeMethodsWrapper     {
        #region Interface methods

        public SafeHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile)
        {
            return NativeMethods.CreateFile(fileName, desiredAccess, shareMode, securityAttributes, creationDisposition, flagsAndAttributes, templateFile);
        }

        public long DeviceIOControl(SafeHandle handle, uint functionId, byte[] inputBuffer, uint inputBufferSize, ref byte[] outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped)
        {
            bool isSuccess = NativeMethods.DeviceIoControl(handle, functionId, inputBuffer, inputBufferSize, outBuffer, outBufferSize, ref bytesReturned, overlapped);
            // The last Win32 error is read straight after the native call, before any other call
            // can overwrite it; it is used only when the call failed.
            long lastError = Marshal.GetLastWin32Error();
            if (!isSuccess)
            {
                // Failure is reported as the Win32 error code and success as 0, so callers treat
                // any nonzero value as an error.
                return lastError;
            }
            return 0;
        }

        public bool ExitWindowsEx(int flags, int reason)
        {
            return NativeMethods.ExitWindowsEx(flags, reason);
        }

        #endregion
    }

}
