using System;
using System.Runtime.InteropServices;
using IECSimulator.DriverAccess;

namespace DriverAccessExample
{
    /// <summary>
    /// Opens the simulated device through DriverWrapper, sends a small struct with
    /// DeviceIOControl and prints what comes back, then shows that a name no device answers
    /// leaves the wrapper invalid.
    /// </summary>
    static class Program
    {
        [StructLayout(LayoutKind.Sequential)]
        struct Request
        {
            public int Code;
            public int Value;
        }

        static void Main()
        {
            var device = new IECSimulator.SimulatedDevice.SimulatedDevice(@"\\.\IECSimulator0");

            var driver = new DriverWrapper(device, @"\\.\{0}{1}", "IECSimulator", 0);
            Console.WriteLine("{0} IsValid: {1}", device.DeviceName, driver.IsValid);

            Request reply;
            long result = driver.DeviceIOControl(0x222004, new Request { Code = 7, Value = 42 }, out reply);
            Console.WriteLine("Sent Code 7, Value 42; result {0}, got back Code {1}, Value {2}", result, reply.Code, reply.Value);

            var missing = new DriverWrapper(device, @"\\.\{0}{1}", "IECSimulator", 1);
            Console.WriteLine(@"\\.\IECSimulator1 IsValid: {0}", missing.IsValid);
        }
    }
}
