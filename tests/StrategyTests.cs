/*
 * Runs SlcpCoordinatorStrategy end to end inside a Sandbox and checks its effects. These cover the
 * SYSTEM_INFO session it writes, whether it zips or uploads depending on TestMode and the saved
 * next upload time, the retry time after a failed upload, and the exit code when telemetry fails.
 * RunPass performs one pass and asserts the exit code. SavedNextUploadTime reads the time back
 * through a fresh Config built from the settings file, so it sees only what was persisted.
 */
using System;
using System.IO;
using System.Linq;
using NationalInstruments.UDC.Core;
using NationalInstruments.UDC.Core.Configuration;
using NationalInstruments.UDC.Core.Logging;
using NationalInstruments.UDC.Slcp.Internal;
using Xunit;

namespace Tests
{
    public class StrategyTests
    {
        private static void RunPass(Sandbox sandbox, ExitCode expected = ExitCode.Success)
        {
            var strategy = new SlcpCoordinatorStrategy(new NativeLogger(sandbox.Logs), sandbox.Config);
            Assert.Equal(expected, strategy.Run(new NativeLogger(sandbox.Logs)));
        }

        private static DateTime SavedNextUploadTime(Sandbox sandbox)
        {
            return new Config(UdcApplicationType.Test, sandbox.SettingsFile).GetNextUploadTime("Slcp", string.Empty);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SystemInfoSessionHoldsEachLoggersRowsUnlessSwitchedOff(bool wmiKillSwitch)
        {
            // With the kill switch on, the OS row must be absent while the other three rows stay.
            using (var sandbox = new Sandbox(wmiKillSwitch ? ", \"WmiKillSwitch\": true" : string.Empty))
            {
                RunPass(sandbox);

                var names = Assert.Single(sandbox.ArchivedSessions(), s => s.ClientId == "SYSTEM_INFO").OtherData.Select(row => row.Key).ToList();
                Assert.Contains("USER_CULTURE", names);
                Assert.Contains("PATH_PRESENCE", names);
                Assert.Contains("PENDING_FILES", names);
                Assert.Equal(!wmiKillSwitch, names.Contains("OS"));
            }
        }

        [Fact]
        public void TestModeZipZipsWithoutUploading()
        {
            using (var sandbox = new Sandbox(", \"TestMode\": \"Zip\""))
            {
                RunPass(sandbox);

                Assert.Single(sandbox.Archives());
                Assert.Empty(sandbox.Received("upload"));
                // MinValue is read back when no next upload time was persisted, so Zip mode left
                // the schedule untouched.
                Assert.Equal(DateTime.MinValue, SavedNextUploadTime(sandbox));
            }
        }

        [Fact]
        public void TestModeBothUploadsWhenNotDue()
        {
            using (var sandbox = new Sandbox(", \"TestMode\": \"Both\""))
            {
                // Saving a next upload time first makes the upload not due. The archive being
                // uploaded anyway, with none left in Logs, shows that Both mode ignores the
                // schedule.
                sandbox.Config.SetNextUploadTime("Slcp", true);

                RunPass(sandbox);

                Assert.Empty(sandbox.Archives());
                Assert.Single(sandbox.Received("upload/slcp-4"));
            }
        }

        [Fact]
        public void FailedUploadStillWritesASoonerNextUploadTime()
        {
            using (var sandbox = new Sandbox())
            {
                // Pointing uploads at a path the StandInServer does not serve makes the upload
                // fail, so the archive stays in Logs.
                sandbox.Config.UploadServer = sandbox.Server + "/nowhere";

                RunPass(sandbox);

                Assert.Single(sandbox.Archives());
                // The persisted time must fall within RetryUploadTimeIncrement ticks of now,
                // rather than using the default increment written to the settings.
                Assert.InRange(SavedNextUploadTime(sandbox), DateTime.Now, DateTime.Now.AddTicks(Config.RetryUploadTimeIncrement));
            }
        }

        [Fact]
        public void TelemetryFailureOnlyChangesTheExitCode()
        {
            using (var sandbox = new Sandbox())
            {
                // The telemetry storage folder cannot be made where a file stands.
                File.WriteAllText(Path.Combine(sandbox.Logs, "sf"), string.Empty);

                // The exit code -2 is the only effect expected from the telemetry failure; the
                // upload asserted below still happens.
                RunPass(sandbox, (ExitCode)(-2));

                Assert.Single(sandbox.Received("upload/slcp-4"));
            }
        }
    }
}
