/*
 * Checks that the log reader turns the row files in a folder into one SlcpData per client session.
 * Client data, license data and other rows are parsed from JSON.V1 values, and reading still works
 * when a broken line is appended. Two reads must give sessions that compare and hash as equal.
 */
using System.IO;
using System.Linq;
using NationalInstruments.UDC.Core.Logging;
using NationalInstruments.UDC.Slcp.LogReader;
using NationalInstruments.UDC.Slcp.LogReader.Internal;
using Xunit;

namespace Tests
{
    public class LogReaderTests
    {
        [Fact]
        public void ReadsOneEntryPerSessionFromRowFiles()
        {
            using (var sandbox = new Sandbox())
            {
                // ClientA has both CLIENT_DATA and a CLIENT_VERSION row, and its version is
                // expected as 1.0 from the JSON, not as 2.0.
                sandbox.WriteSession("ClientA",
                    ("CLIENT_DATA", "JSON.V1::{\"clientId\":\"ClientA\",\"version\":\"1.0\",\"serialNumber\":\"A-1;x\",\"reserved\":\"\"}"),
                    ("NILM_DATA", "JSON.V1::[{\"component\":\"Pro\",\"licenseData\":{\"up\":\"alice\"},\"sessionData\":\"s\"}]"),
                    ("CLIENT_VERSION", "2.0"),
                    ("CUSTOM", "kept"));
                // A licenseData array is expected to give one license per element, in order.
                sandbox.WriteSession("ClientB",
                    ("NILM_DATA", "JSON.V1::[{\"component\":\"Base\",\"licenseData\":[{\"up\":\"bob\"},{\"up\":\"carol\"}],\"sessionData\":\"s\"}]"));
                // Appends an unterminated element to the first file, and both sessions must still
                // be read.
                File.AppendAllText(Directory.GetFiles(sandbox.Logs).First(), "<UDC mid=\"broken\n");

                // Keyed by ClientId, so a duplicate client id would throw here.
                var sessions = new LogReader().ReadSessions(sandbox.Logs, new NativeLogger(sandbox.Logs)).ToDictionary(s => s.ClientId);

                Assert.Equal(2, sessions.Count);
                SlcpData clientA = sessions["ClientA"];
                Assert.Equal("1.0", clientA.ClientVersion);
                // The semicolon in the serial must survive without the value being split.
                Assert.Equal("A-1;x", Assert.Single(clientA.ClientData).Serial);
                Assert.Equal("alice", Assert.Single(clientA.LicenseData).Data["up"]);
                Assert.Contains(new OtherData { Key = "CUSTOM", Value = "kept" }, clientA.OtherData);
                Assert.Equal(new[] { "bob", "carol" }, sessions["ClientB"].LicenseData.Select(license => license.Data["up"]));

                // A second read gives equal sessions in new lists: they hash alike and compare with null.
                var again = new LogReader().ReadSessions(sandbox.Logs, new NativeLogger(sandbox.Logs));
                // Four sessions collapse to two only if equality and hashing compare content
                // rather than list identity.
                Assert.Equal(2, sessions.Values.Concat(again).ToHashSet().Count);
                // Uses both operand orders of the equality operator with null.
                Assert.True(clientA != null && !(null == clientA));
            }
        }
    }
}
