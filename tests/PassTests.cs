/*
 * Runs the console runner's Main end to end on prepared logs and checks one pass: the exit code,
 * the coordinator's own session log, one uploaded archive, the archived sessions and a next upload
 * time in the future. It then holds the pass's global mutex and expects a second Main on another
 * thread to return AnotherInstanceRunning.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using NationalInstruments.UDC.Core;
using NationalInstruments.UDC.Core.Configuration;
using NationalInstruments.UDC.Slcp;
using NationalInstruments.UDC.Slcp.Internal;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit does not run tests of the same collection in parallel with each other.
    /// </summary>
    [Collection("Native library")]
    public class PassTests
    {
        [Fact]
        public void MainRunsOnePassUnderItsMutex()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.WriteSession("ClientA");
                // Config's public constructor reads settings.json from the program folder, so the
                // prepared settings are copied there, replacing any earlier copy.
                File.Copy(sandbox.SettingsFile, Path.Combine(AppContext.BaseDirectory, "settings.json"), true);

                // The 32 argument sets the bitness that is checked below as the BITNESS row.
                Assert.Equal(0, SlcpConsoleRunner.Main(new[] { "32" }));

                // The coordinator's own session was open while the folder was zipped, so it stays.
                string ownLog = File.ReadAllText(Assert.Single(Directory.GetFiles(sandbox.Logs, "SlcpCoordinator*.xml")));
                Assert.Contains("name=\"BITNESS\" value=\"32\"", ownLog);
                Assert.Contains("name=\"SESSION_DURATION\"", ownLog);
                Assert.Single(sandbox.Received("upload/slcp-4"));
                Assert.Equal(new[] { "ClientA", "SYSTEM_INFO" }, sandbox.ArchivedSessions().Select(s => s.ClientId).OrderBy(id => id));
                // The successful pass must have moved the Slcp schedule past the current time.
                Assert.True(new Config(UdcApplicationType.Test).GetNextUploadTime("Slcp", string.Empty) > DateTime.Now);

                // While another pass holds the mutex, a pass does nothing.
                using (var mutex = new Mutex(false, @"Global\" + SlcpCoordinatorStrategy.GlobalMutexName))
                {
                    // Owned by this thread, so the other thread's zero-wait attempt fails at once.
                    mutex.WaitOne();
                    int exitCode = 0;
                    // A separate thread is needed because a mutex can be taken again by the thread
                    // that owns it.
                    var otherPass = new Thread(() => exitCode = SlcpConsoleRunner.Main(new string[0]));
                    otherPass.Start();
                    otherPass.Join();
                    Assert.Equal((int)ExitCode.AnotherInstanceRunning, exitCode);
                    mutex.ReleaseMutex();
                }
            }
        }
    }
}
