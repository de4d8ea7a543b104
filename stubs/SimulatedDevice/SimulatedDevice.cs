// Stand-in for the device driver that IECSimulator.DriverAccess talks to through CreateFile and
// DeviceIoControl. No such device exists here, and the Win32 calls do not exist off Windows, so
// this implements the library's INativeMethodsWrapper seam: CreateFile opens only this device's
// own name, DeviceIOControl echoes the input bytes back as the output, and ExitWindowsEx does
// nothing.
using System;
using System.Runtime.InteropServices;
using IECSimulator.DriverAccess;
using Microsoft.Win32.SafeHandles;

namespace IECSimulator.SimulatedDevice
{
    public class SimulatedDevice : INativeMethodsWrapper
    {
        public const long ERROR_INVALID_HANDLE = 6;

        public string DeviceName { get; private set; }

        public SimulatedDevice(string deviceName)
        {
            DeviceName = deviceName;
        }

        /// <summary>
        /// A valid handle for this device's name, an invalid one for any other.
        /// </summary>
        public SafeHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile)
        {
            return new DeviceHandle(string.Equals(fileName, DeviceName, StringComparison.OrdinalIgnoreCase) ? new IntPtr(1) : new IntPtr(-1));
        }

        /// <summary>
        /// Copies as much of the input as the output holds and returns 0, or returns
        /// ERROR_INVALID_HANDLE for a missing, invalid or closed handle.
        /// </summary>
        public long DeviceIOControl(SafeHandle handle, uint functionId, byte[] inputBuffer, uint inputBufferSize, ref byte[] outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped)
        {
            if (handle == null || handle.IsInvalid || handle.IsClosed)
            {
                return ERROR_INVALID_HANDLE;
            }

            bytesReturned = Math.Min(inputBufferSize, outBufferSize);
            if (bytesReturned > 0)
            {
                Array.Copy(inputBuffer, outBuffer, bytesReturned);
            }
            return 0;
        }

        public bool ExitWindowsEx(int flags, int reason)
        {
            return true;
        }

        class DeviceHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            public DeviceHandle(IntPtr value) : base(true)
            {
                SetHandle(value);
            }

            protected override bool ReleaseHandle()
            {
                return true;
            }
        }
    }
}
