/*
 * Exercises the app's contact with things outside it: the TDT check library, whose answers follow
 * the CHECKTDT_* environment variables, a launcher script started during activation, the logging
 * web service reached over HTTP, and shortcut files resolved through the interop assembly. The
 * helpers change process-wide state: environment variables, AppSettings.Default values, the
 * current directory and UnmanagedCodeWrapper's shared instance. Each test puts back what it
 * changed in a finally block or Dispose so later tests see the previous values. TdtCheckTests
 * shares the ATD registry key with the rest of its collection and checks the flags
 * CheckATEnrollment writes there.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Intel.AntiTheft.DiscoveryApp;
using Xunit;
using AppSettings = Intel.AntiTheft.DiscoveryApp.Properties.Settings;

namespace SeltaTec.Tests
{
    /// <summary>Sets what the TDT stand-in (libchecktdt.so) reports, and clears it afterwards.</summary>
    sealed class TdtStandIn : IDisposable
    {
        /// <summary>
        /// This lists every variable a test may set, including the ISV id and version set by hand
        /// in TheLibraryGivesTheIsvIdAndItsDottedVersion, so Dispose clears them all.
        /// </summary>
        static readonly string[] Variables = { "CHECKTDT_STATUS", "CHECKTDT_CLIENT_VERSION", "CHECKTDT_VERSION", "CHECKTDT_ISVID" };

        /// <summary>
        /// Sets only status and client version; the ISV id and version stay unset unless a test
        /// adds them.
        /// </summary>
        public TdtStandIn(int status, int clientVersion)
        {
            Environment.SetEnvironmentVariable("CHECKTDT_STATUS", status.ToString());
            Environment.SetEnvironmentVariable("CHECKTDT_CLIENT_VERSION", clientVersion.ToString());
        }

        public void Dispose()
        {
            foreach (string variable in Variables)
            {
                // Setting a variable to null removes it from the process environment.
                Environment.SetEnvironmentVariable(variable, null);
            }
        }
    }

    [Collection("ATD key")]
    public class TdtCheckTests
    {
        readonly AtdKeyFixture _atd;

        public TdtCheckTests(AtdKeyFixture atd)
        {
            _atd = atd;
            // After clearing, ATAvailable and ATEnrolled are absent until CheckATEnrollment writes
            // them.
            _atd.Clear();
        }

        /// <summary>
        /// Enrollment follows the status code, while capability follows the client version: rows
        /// two and three share a status, and version 3 reports capable where version 2 does not.
        /// </summary>
        [Theory]
        [InlineData(IntelCheckTDTProvider.CHKTDT_ENROLLED, 3, true, true)]
        [InlineData(IntelCheckTDTProvider.CHKTDT_NOT_ENROLLED, 3, false, true)]
        [InlineData(IntelCheckTDTProvider.CHKTDT_NOT_ENROLLED, 2, false, false)]
        public void CheckATEnrollmentReportsAndRecordsWhatTheLibrarySays(int status, int clientVersion, bool enrolled, bool capable)
        {
            DiscoverySettings.Use("ApplicationIsInstalled", "true");
            using (new TdtStandIn(status, clientVersion))
            {
                bool bEnrolled, bCapable;

                Assert.True(SystemCheckWorkflow.SharedInstance.CheckATEnrollment(out bEnrolled, out bCapable));

                Assert.Equal(enrolled, bEnrolled);
                Assert.Equal(capable, bCapable);
                // The registry flags are DWORDs, 1 or 0, mirroring the out values.
                Assert.Equal(capable ? 1 : 0, _atd.Atd.GetValue("ATAvailable"));
                Assert.Equal(enrolled ? 1 : 0, _atd.Atd.GetValue("ATEnrolled"));
            }
        }

        [Fact]
        public void TheLibraryGivesTheIsvIdAndItsDottedVersion()
        {
            using (new TdtStandIn(IntelCheckTDTProvider.CHKTDT_ENROLLED, 3))
            {
                uint isvId;
                // With no CHECKTDT_ISVID in the environment, GetTDTISV returns false.
                Assert.False(IntelCheckTDTProvider.SharedInstance.GetTDTISV(out isvId));

                Environment.SetEnvironmentVariable("CHECKTDT_ISVID", "13100");
                Environment.SetEnvironmentVariable("CHECKTDT_VERSION", "3.1.2.7");

                Assert.True(IntelCheckTDTProvider.SharedInstance.GetTDTISV(out isvId));
                Assert.Equal(13100u, isvId);
                Assert.Equal("3.1.2.7", IntelCheckTDTProvider.SharedInstance.GetCheckTDTVersion());
            }
        }
    }

    public class ActivationWaitTests
    {
        [Fact]
        public void ALauncherProfileStartsItsProgramAndReturnsOnceEnrolled()
        {
            DiscoverySettings.Use("ApplicationIsInstalled", "false");
            string folder = TestFolder.Create("Launcher");
            // The script writes started.txt relative to its working directory, and the assertion
            // reads it from folder, so the launcher has to run with folder as its current
            // directory.
            string launcher = TestFolder.File(folder, "launch.sh", "#!/bin/sh\necho started > started.txt\n");
            // The file is written without execute permission, so chmod +x is run and awaited
            // before the provider starts it.
            Process.Start("chmod", "+x \"" + launcher + "\"").WaitForExit();
            var provider = new TestProvider();
            provider.MatchedProfile = provider.Add("Launcher", ISVATSoftwareProfileType.Installer, ISVATSoftwareProfileExecutionType.LauncherExe, folder, "launch.sh");
            // The interval is 1 second and the timeout 30. Enrollment is already reported, so the
            // wait should end after about one interval, which the 1 to 10 second range below
            // checks.
            AppSettings.Default["ActivationCheckIntervalSeconds"] = 1;
            AppSettings.Default["ActivationCheckTimeoutSeconds"] = 30;
            // The current directory is saved here and put back in finally, as the launch may
            // change it.
            string currentDirectory = Directory.GetCurrentDirectory();
            var results = new ActivateATServiceWorkflowResult();
            var watch = Stopwatch.StartNew();
            try
            {
                using (new TdtStandIn(IntelCheckTDTProvider.CHKTDT_ENROLLED, 3))
                {
                    // Cancellation is supported but never requested, so results.Cancelled stays
                    // false.
                    provider.InstallATServiceSoftware(new BackgroundWorker { WorkerSupportsCancellation = true }, results);
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(currentDirectory);
            }

            Assert.InRange(watch.Elapsed.TotalSeconds, 1, 10);
            Assert.False(results.Error);
            Assert.False(results.Cancelled);
            // The logged line carries the check interval, 1, and the enrolled result, True.
            Assert.Contains("Waiting for enrollment or timeout 1, True", LoggingProvider.SharedInstance.LogToString());
            Assert.Equal("started", File.ReadAllText(Path.Combine(folder, "started.txt")).Trim());
        }
    }

    public class LogSubmissionTests
    {
        [Fact]
        public void EndLoggingPostsTheRunsEntriesToTheLoggingService()
        {
            // Binding port 0 lets the OS choose a free port, which is read and then released for
            // HttpListener to use.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            string posted = null;
            // Serves exactly one request: it keeps the posted body and answers with an empty SOAP
            // LogApplicationRunResponse so the client sees a successful reply.
            var service = new Thread(() =>
            {
                HttpListenerContext context = listener.GetContext();
                posted = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] response = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><LogApplicationRunResponse xmlns=\"https://discover-at.example/Services/\" /></soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(response, 0, response.Length);
                context.Response.Close();
            });
            service.Start();
            // The configured logger address is saved so finally can restore it for other tests.
            object uriLoggerService = AppSettings.Default["UriLoggerService"];
            DiscoverySettings.Use("SubmitMetrics", "true");
            // A fresh GUID marks this run's entry, so the posted body and the log can be searched
            // for it alone.
            string marker = Guid.NewGuid().ToString();
            try
            {
                AppSettings.Default["UriLoggerService"] = string.Format("http://127.0.0.1:{0}/Services/Logger.asmx", port);
                LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.OSVersion, marker);
                LoggingProvider.SharedInstance.EndLogging();

                // The service thread ends only after handling a request, so a Join within 10
                // seconds shows EndLogging posted to it.
                Assert.True(service.Join(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                AppSettings.Default["UriLoggerService"] = uriLoggerService;
                listener.Close();
            }

            // The entry is serialized as a LogEntry element with Type and Value children.
            Assert.Contains("<LogEntry><Type>OSVersion</Type><Value>" + marker + "</Value>", posted);
            string log = LoggingProvider.SharedInstance.LogToString();
            // Only log text after the marker is checked, so errors logged earlier in the process
            // do not fail this test.
            Assert.DoesNotContain(" - Error : ", log.Substring(log.IndexOf(marker)));
        }
    }

    public class ShortcutTests
    {
        /// <summary>A Shell Link file with an ANSI link info path and Unicode string data.</summary>
        static byte[] ShellLink(string target, string workingDirectory, string arguments)
        {
            // Builds the bytes in order: a fixed header, a link info block holding the target
            // path, then the working directory and arguments as counted strings.
            var link = new MemoryStream();
            var writer = new BinaryWriter(link);
            // The header opens with its own size, 0x4C, followed by 16 zero bytes.
            writer.Write(0x4C);
            writer.Write(new byte[16]);
            writer.Write(0x2 | 0x10 | 0x20 | 0x80);
            // So far 4 + 16 + 4 = 24 bytes (0x18) are written, and this zero fill brings the
            // header to 0x4C bytes.
            writer.Write(new byte[0x4C - 0x18]);
            // Encoding.Default gives the ANSI bytes, and the appended \0 ends the path inside
            // them.
            byte[] basePath = Encoding.Default.GetBytes(target + "\0");
            // The block size is the 0x1C bytes of its seven ints, this one included, plus the
            // terminated path and the single zero byte written after it.
            writer.Write(0x1C + basePath.Length + 1);
            writer.Write(0x1C);
            writer.Write(0x1);
            writer.Write(0);
            // This 0x1C and the 0x1C + basePath.Length below match, counted from the block's first
            // byte, where the path and the trailing zero byte land.
            writer.Write(0x1C);
            writer.Write(0);
            writer.Write(0x1C + basePath.Length);
            writer.Write(basePath);
            writer.Write((byte)0);
            // Each string is a 16-bit character count followed by UTF-16 bytes with no terminator;
            // "/manage now" writes 11, then 22 bytes.
            foreach (string text in new[] { workingDirectory, arguments })
            {
                writer.Write((ushort)text.Length);
                writer.Write(Encoding.Unicode.GetBytes(text));
            }
            return link.ToArray();
        }

        [Fact]
        public void ASymbolicLinkProfileStartsWhatTheShortcutNames()
        {
            string programFolder = TestFolder.Create("Program");
            string target = TestFolder.File(programFolder, "manager.exe");
            // The link goes under the folder that StartMenu makes %CommonStartMenuPrograms% expand
            // to.
            string linkFolder = Path.Combine(StartMenu.ProgramsFolder, "Service");
            Directory.CreateDirectory(linkFolder);
            File.WriteAllBytes(Path.Combine(linkFolder, "Service.lnk"), ShellLink(target, programFolder, "/manage now"));
            var provider = new TestProvider();
            // The profile path uses the placeholder, which has to expand to ProgramsFolder for
            // Service.lnk to be found.
            var profile = provider.Add("Shortcut", ISVATSoftwareProfileType.Manager, ISVATSoftwareProfileExecutionType.SymbolicLink,
                "%CommonStartMenuPrograms%/Service/", "Service.lnk");
            string currentDirectory = Directory.GetCurrentDirectory();
            try
            {
                // The interop swap is undone in finally, even when an assertion fails.
                InstalledInterop.Use();
                string resolvedTarget, workingDirectory, arguments;
                // Resolving the link directly first separates a failure to read the shortcut from
                // a failure to build the process.
                Assert.True(UnmanagedCodeWrapper.SharedInstance.ResolveShortcut(Path.Combine(linkFolder, "Service.lnk"), out resolvedTarget, out workingDirectory, out arguments));
                using (Process process = profile.InitializeProcessFromProfile())
                {
                    // The working directory and arguments come from the link's string data, and
                    // FileName holds only the target's file name within that directory.
                    Assert.Equal(programFolder, process.StartInfo.WorkingDirectory);
                    Assert.Equal("manager.exe", process.StartInfo.FileName);
                    Assert.Equal("/manage now", process.StartInfo.Arguments);
                }
            }
            finally
            {
                InstalledInterop.Restore();
                Directory.SetCurrentDirectory(currentDirectory);
            }
        }
    }

    /// <summary>
    /// Holds the interop assembly that the installed layout loads from beside SeltaTec.exe. The
    /// app finds that folder through new Uri(directory of its CodeBase), which Mono refuses
    /// ("file:/dir"), so here the assembly is loaded from the same folder through its Location.
    /// </summary>
    class InstalledInterop : UnmanagedCodeWrapper
    {
        /// <summary>
        /// Holds the replaced instance between Use and Restore; a second Use without a Restore in
        /// between would store an InstalledInterop here instead.
        /// </summary>
        static UnmanagedCodeWrapper _original;

        InstalledInterop()
        {
            // The path comes from the folder holding UnmanagedCodeWrapper's assembly, so
            // Interop.IWshRuntimeLibrary.dll has to sit beside it.
            IWshRuntimeLibraryAssembly = System.Reflection.Assembly.LoadFrom(
                Path.Combine(Path.GetDirectoryName(typeof(UnmanagedCodeWrapper).Assembly.Location), "Interop.IWshRuntimeLibrary.dll"));
        }

        public static void Use()
        {
            _original = _sharedInstance;
            _sharedInstance = new InstalledInterop();
        }

        public static void Restore()
        {
            _sharedInstance = _original;
        }
    }
}
