namespace IECSimulator.DriverAccess
{
    using System;

    /// <summary>
    /// Interface for a driver that is bound to one particular device.
    /// </summary>
    public interface IDriverWrapper
    {
        /// <summary>
        /// Indicates whether this interface has been successfully initialized.
        /// </summary>
        bool IsValid
        {
            get;
        }


        /// <summary>
        /// DriverWrapper returns 0 on success or the Win32 last-error code on failure.
        /// </summary>
        long DeviceIOControl(uint functionId, byte[] inputBuffer, uint inputBufferSize, ref byte[] outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);
    }

    /// <summary>
    /// Native calls sit behind this interface so driver access can run against another
    /// implementation.
    /// </summary>
    public interface INativeMethodsWrapper
    {
        System.Runtime.InteropServices.SafeHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);
        long DeviceIOControl(System.Runtime.InteropServices.SafeHandle handle, uint functionId, byte[] inputBuffer, uint inputBufferSize, ref byte[] outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);
        bool ExitWindowsEx(int flags, int reason);
    }
}
