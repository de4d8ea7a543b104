/*
 * Checks that DriverWrapper, built over a SimulatedDevice, opens only a name the simulator
 * accepts. It also checks that a blittable struct goes through a control call and comes back, that
 * a failed call returns an error code with the output left at its default, and that the extension
 * methods reject null arguments with ArgumentNullException. xUnit makes a new class instance per
 * test, so each test gets its own SimulatedDevice.
 */
using System;
using System.Runtime.InteropServices;
using IECSimulator.DriverAccess;
using IECSimulator.SimulatedDevice;
using Xunit;

namespace SeltaTec.Tests
{
    public class DriverAccessTests
    {
        /// <summary>
        /// This is the name the simulator accepts, while IECSimulator1 and the empty string serve
        /// as names it refuses.
        /// </summary>
        const string DeviceName = @"\\.\IECSimulator0";
        readonly SimulatedDevice _device = new SimulatedDevice(DeviceName);

        /// <summary>
        /// Sequential layout fixes the marshalled order: 4 bytes of Code, then two 2-byte shorts, 8
        /// bytes in all, so each value comes back in the field it left from.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct Reading
        {
            public int Code;
            public short Low;
            public short High;
        }

        [Theory]
        [InlineData("")]
        [InlineData(@"\\.\IECSimulator1")]
        public void ANameThatCannotBeOpenedLeavesTheWrapperInvalid(string name)
        {
            Assert.False(new DriverWrapper(_device, name).IsValid);
        }

        [Fact]
        public void AStructGoesOutAndComesBack()
        {
            // The format overload fills the pattern with its arguments, giving \\.\IECSimulator0,
            // the same name as DeviceName.
            var driver = new DriverWrapper(_device, @"\\.\{0}{1}", "IECSimulator", 0);
            Reading reply;

            // Neither -2 nor 300 fits in one byte, so the equal replies below show each short came
            // back whole.
            long result = driver.DeviceIOControl(1, new Reading { Code = 0x12345678, Low = -2, High = 300 }, out reply);

            Assert.True(driver.IsValid);
            Assert.Equal(0, result);
            Assert.Equal(0x12345678, reply.Code);
            Assert.Equal(-2, reply.Low);
            Assert.Equal(300, reply.High);
        }

        [Fact]
        public void AnErrorCodeLeavesTheOutputAtItsDefault()
        {
            var driver = new DriverWrapper(_device, @"\\.\IECSimulator1");
            Reading reply;

            // A call on a wrapper whose device never opened is expected to return
            // ERROR_INVALID_HANDLE and leave reply zeroed.
            long result = driver.DeviceIOControl(1, new Reading { Code = 5 }, out reply);

            Assert.Equal(SimulatedDevice.ERROR_INVALID_HANDLE, result);
            Assert.Equal(default(Reading), reply);
        }

        [Fact]
        public void TheExtensionsRefuseANullWrapperOrReturnBuffer()
        {
            byte[] returnBuffer = null;
            Reading reply;

            // Each lambda holds a single null: the wrapper in the first two and the ref return
            // buffer in the third.
            Assert.Throws<ArgumentNullException>(() => DriverWrapperExtensions.DeviceIOControl(null, 1));
            Assert.Throws<ArgumentNullException>(() => DriverWrapperExtensions.DeviceIOControl<Reading>(null, 1, out reply));
            Assert.Throws<ArgumentNullException>(() => new DriverWrapper(_device, DeviceName).DeviceIOControl(1, null, ref returnBuffer));
        }
    }
}
