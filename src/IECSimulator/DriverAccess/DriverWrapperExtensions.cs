/*
 * Convenience overloads over IDriverWrapper.DeviceIOControl that build the buffers and sizes for
 * the common cases: no data, an input object, an input plus a caller buffer, and a typed output.
 * Input objects are turned into raw bytes by StructSerializer, with their size taken from
 * Marshal.SizeOf. Typed output is allocated at Marshal.SizeOf(T) bytes and deserialized only when
 * the call returns 0, the success code.
 */
namespace IECSimulator.DriverAccess
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class contains helper methods for use with the IDriverWrapper
    /// </summary>
    public static class DriverWrapperExtensions
    {
        /// <summary>
        /// Sends a request with no input and a zero-length output buffer, for control codes that
        /// carry no data.
        /// </summary>
        public static long DeviceIOControl(this IDriverWrapper wrapper, uint function)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException(nameof(wrapper));
            }
            var bytesReturned = (uint)0;
            var outBuffer = new byte[0];
            return wrapper.DeviceIOControl(function, null, 0, ref outBuffer, 0, ref bytesReturned, IntPtr.Zero);
        }


        public static long DeviceIOControl(this IDriverWrapper wrapper, uint function, Object input)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException(nameof(wrapper));
            }
            // A null input sends an empty array with size 0; otherwise the size is the object's
            // marshalled size.
            var inputBufferSize = (uint)(input == null ? 0 : Marshal.SizeOf(input));
            var bytesReturned = (uint)0;
            var inputBuffer = input == null ? new byte[0] : StructSerializer.RawSerialize(input);
            var outBuffer = new byte[0];
            return wrapper.DeviceIOControl(function, inputBuffer, inputBufferSize, ref outBuffer, 0, ref bytesReturned, IntPtr.Zero);
        }

        public static long DeviceIOControl(this IDriverWrapper wrapper, uint function, Object input, ref byte[] returnBuffer)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException(nameof(wrapper));
            }
            // The caller's buffer length fixes the output size, and the buffer is passed by
            // reference so the lower layer may hand back a different array.
            if (returnBuffer == null)
            {
                throw new ArgumentNullException(nameof(returnBuffer));
            }
            long returnValue = 0;
            var inputBufferSize = (uint)(input == null ? 0 : Marshal.SizeOf(input));
            var bytesReturned = (uint)0;
            var inputBuffer = input == null ? new byte[0] : StructSerializer.RawSerialize(input);
            var outBufferSize = (uint)(returnBuffer == null ? 0 : returnBuffer.Length);
            returnValue = wrapper.DeviceIOControl(function, inputBuffer, inputBufferSize, ref returnBuffer, outBufferSize, ref bytesReturned, IntPtr.Zero);

            return returnValue;
        }

        public static long DeviceIOControl<T>(this IDriverWrapper wrapper, uint function, out T output)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException(nameof(wrapper));
            }

            output = default(T);
            // Same as the input overload with a null input, so no input bytes are sent.
            return DeviceIOControl<T>(wrapper, function, null, out output);
        }

        public static long DeviceIOControl<T>(this IDriverWrapper wrapper, uint function, Object input, out T output)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException(nameof(wrapper));
            }

            output = default(T);

            // For a T made of two 4-byte ints this allocates 8 bytes, which serve as both the
            // output buffer and its declared size.
            var outputSize = (uint)Marshal.SizeOf(typeof(T));
            var outBuffer = new byte[outputSize];
            long returnValue = wrapper.DeviceIOControl(function, input, ref outBuffer);

            // On a nonzero result the buffer is not read and output stays default(T).
            if (returnValue == 0)
            {
                output = StructSerializer.RawDeserialize<T>(outBuffer, 0);
            }

            return returnValue;
        }
    }
}
