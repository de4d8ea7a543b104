/*
 * Wraps access to one named device driver: the constructor builds the name, opens a handle once
 * through the injected native wrapper to set IsValid, and closes it again at once. Each
 * DeviceIOControl call then opens a fresh handle, forwards the request to the native wrapper and
 * disposes the handle afterwards, so no handle is held between calls. TryOpenHandle is the only
 * place handles are obtained, and it returns null instead of throwing.
 */
namespace IECSimulator.DriverAccess
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Threading;

    public class DriverWrapper : IDriverWrapper
    {
        #region Instance Fields

        private readonly INativeMethodsWrapper wrapper;
        private readonly string driverName;

        #endregion

        /// <summary>
        /// The name is formatted with the invariant culture, so a format "Drv{0}" with argument 3
        /// gives "Drv3" whatever the machine locale.
        /// </summary>
        public DriverWrapper(INativeMethodsWrapper wrapper, String driverNameFormat, params Object[] args)
            : this(wrapper, string.Format(CultureInfo.InvariantCulture, driverNameFormat, args))
        {
        }

        public DriverWrapper(INativeMethodsWrapper wrapper, String driverName)
        {
            // Mark as invalid if name is NULL or empty
            if (string.IsNullOrEmpty(driverName))
            {
                // Returning early leaves the wrapper and driver name null; callers see only
                // IsValid as false.
                IsValid = false;
                return;
            }

            this.driverName = driverName;
            this.wrapper = wrapper;

            // Set principal to Current Windows user
            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

            // A trial open shows the driver can be reached now; the handle is released at once, so
            // validity does not promise that later opens succeed.
            IsValid = TryInitialize();
        }

        #region Interface methods
        public bool IsValid
        {
            get;
            private set;
        }

        #region IDriverWrapper Members

        public long DeviceIOControl(uint functionId, byte[] inputBuffer, uint inputBufferSize, ref byte[] outBuffer, uint outBufferSize, ref uint bytesReturned, System.IntPtr overlapped)
        {
            long returnValue = 0;
            try
            {
                // If no handle could be opened, null is passed on to the native wrapper; a using
                // block on null is allowed and disposes nothing.
                using (SafeHandle handle = this.TryOpenHandle())
                {
                    returnValue = this.wrapper.DeviceIOControl(handle, functionId, inputBuffer, inputBufferSize, ref outBuffer, outBufferSize, ref bytesReturned, overlapped);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return returnValue;
        }
        #endregion

        #endregion

        bool TryInitialize()
        {
            // Try open handle
            using (SafeHandle handle = TryOpenHandle())
            {
                // If handle is no valid return false else close current handle return true
                return (null != handle);
            }
        }

        SafeHandle TryOpenHandle()
        {
            SafeHandle driverHandle = null;
            SafeHandle returned = null;
            try
            {
                driverHandle = this.wrapper.OpenDriver(this.driverName);

                // Foe intialization we do not use a method from CsAtsbNativeMethods hence we have to verify the handle
                if (driverHandle != null && !driverHandle.IsInvalid && !driverHandle.IsClosed)
                {
                    // Ownership moves to the caller, who must dispose it; clearing the local stops
                    // the finally block from closing the handle being returned.
                    returned = driverHandle;
                    driverHandle = null;
                }
            }
            catch (Exception)
            {
                // Nothing we need for this catch
            }
            finally
            {
                // Only a handle that came back invalid or closed, or one obtained before an
                // exception, is still held here, and it is released.
                if (driverHandle != null)
                {
                    driverHandle.Dispose();
                    driverHandle = null;
                }
            }
            return returned;
        }
    }
}
