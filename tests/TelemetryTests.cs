/*
 * Drives SmartflowProcessor directly over sessions in a Sandbox and checks what reaches the
 * server's sf path and what is logged when the native library refuses a call. ClientData builds
 * the CLIENT_DATA row a session needs in order to be sent. The first test reads its sessions back
 * with LogReader, while the second builds one in memory. Sharing a named collection keeps these
 * tests from running in parallel with each other.
 */
using System;
using System.IO;
using NationalInstruments.UDC.Core.Logging;
using NationalInstruments.UDC.Slcp.LogReader;
using NationalInstruments.UDC.Slcp.LogReader.Internal;
using NationalInstruments.UDC.Slcp.Smartflow.Internal;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Through the native library stand-in, whose state is shared by the whole process.
    /// </summary>
    [Collection("Native library")]
    public class TelemetryTests
    {
        private static (string, string) ClientData(string clientId, string serial)
        {
            // The serial is placed into the JSON unchanged, so "A-1;extra" reaches the processor
            // whole, yet the first test expects only "A-1" to be sent.
            return ("CLIENT_DATA", $"JSON.V1::{{\"clientId\":\"{clientId}\",\"version\":\"1.0\",\"serialNumber\":\"{serial}\",\"reserved\":\"\"}}");
        }

        [Fact]
        public void SendsTheFilteredSessionsOnceOnTheLastSession()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.WriteSession("ClientA", ClientData("ClientA", "A-1;extra"),
                    ("NILM_DATA", "JSON.V1::[{\"component\":\"Pro\",\"licenseData\":{\"up\":\"alice\",\"ue\":\"alice@example.com\"},\"sessionData\":\"s\"}]"));
                sandbox.WriteSession("ClientB", ClientData("ClientB", "B-2"));
                sandbox.WriteSession("my_ni_max_tool", ClientData("my_ni_max_tool", "M-3"));
                // A session written with no rows has no CLIENT_DATA and must be left out.
                // my_ni_max_tool is left out even though it has client data.
                sandbox.WriteSession("NoClientData");
                var logger = new NativeLogger(sandbox.Logs);
                var sessions = new LogReader().ReadSessions(sandbox.Logs, logger);

                // The true argument is what the test name calls the last session. Exactly one file
                // reaching the server shows that all the kept sessions went out in a single send.
                Assert.True(new SmartflowProcessor().ProcessSessions(sandbox.Config.SfServer, sandbox.Logs, sessions, true, logger));

                string sent = File.ReadAllText(Assert.Single(sandbox.Received("sf")));
                // Expects the serial cut at the semicolon, the component's licence data sent as
                // field 9, and its two values joined by a comma as field 5.
                Assert.Contains("product=ClientA;version=1.0\n4=A-1\n9=\"Pro\":\"{\"up\":\"alice\",\"ue\":\"alice@example.com\"}\",\n5=alice,alice@example.com\n8=\"AppPath\":", sent);
                Assert.Contains("product=ClientB;version=1.0\n4=B-2\n", sent);
                Assert.DoesNotContain("my_ni_max_tool", sent);
                Assert.DoesNotContain("NoClientData", sent);
                // After the send, the local data.phd under Logs/sf is left empty.
                Assert.Empty(File.ReadAllText(Path.Combine(sandbox.Logs, "sf", "data.phd")));
            }
        }

        [Fact]
        public void FailingNativeCallIsLoggedAndStopStillRuns()
        {
            using (var sandbox = new Sandbox())
            using (var logger = new NativeLogger(sandbox.Logs))
            {
                logger.Start("Coordinator");
                // Without a client version the library refuses to start, and Stop then finds it closed.
                var session = new SlcpData { ClientId = "ClientA", ClientData = { new ClientData { ClientId = "ClientA", Serial = "A-1" } } };

                // ProcessSessions reports the failure by returning false rather than throwing, and
                // both the start error and the stop error are logged.
                Assert.False(new SmartflowProcessor().ProcessSessions(sandbox.Config.SfServer, sandbox.Logs, new[] { session }, true, logger));

                string log = File.ReadAllText(Assert.Single(Directory.GetFiles(sandbox.Logs, "Coordinator*.xml")));
                // The log holds messages URI-escaped, so the expected text is escaped the same way
                // before searching.
                Assert.Contains(Uri.EscapeDataString("SfProcessor: ProcessSession: System.NotSupportedException: SF Error in NativeMethods.InitializePhdl: NullParameter"), log);
                Assert.Contains(Uri.EscapeDataString("SfProcessor: ProcessSession Stop: System.NotSupportedException: SF Error in NativeMethods.ClosePhdl: NotInitialized"), log);
                Assert.Empty(sandbox.Received("sf"));
            }
        }
    }
}
