namespace IECSimulator.DriverAccess
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Marshals a struct to its bytes and back; the sizes are Marshal.SizeOf's.
    /// </summary>
    internal static class StructSerializer
    {
        public static byte[] RawSerialize(object value)
        {
            int size = Marshal.SizeOf(value);
            byte[] bytes = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, buffer, false);
                Marshal.Copy(buffer, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }

        public static T RawDeserialize<T>(byte[] bytes, int offset)
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, offset, buffer, size);
                return (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
