/*
 * Checks that DirectoryZipper archives only finished logs. Two complete sessions are zipped and
 * removed, while the log still held open by a started logger stays in place. Setting MaxZipSize to
 * 1 forces a separate archive for each log.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using NationalInstruments.UDC.Core.Logging;
using NationalInstruments.UDC.Core.Zipping;
using Xunit;

namespace Tests
{
    public class ZipperTests
    {
        [Fact]
        public void ZipsClosedLogsIntoArchivesCappedByTheMaxZipSize()
        {
            using (var sandbox = new Sandbox())
            using (var openLog = new NativeLogger(sandbox.Logs))
            {
                sandbox.WriteSession("ClientA");
                sandbox.WriteSession("ClientB");
                openLog.Start("Open");
                // The Sandbox wrote a MaxZipSize of 1000000 to the settings. This later value
                // takes effect because the zipper is given the same Config object.
                sandbox.Config.MaxZipSize = 1;

                new DirectoryZipper(sandbox.Config).Zip(sandbox.Logs);

                // Each archive reached the maximum size with its first log.
                Assert.Equal(new[] { 1, 1 }, sandbox.Archives().Select(archive =>
                {
                    using (ZipArchive zip = ZipFile.OpenRead(archive))
                    {
                        return zip.Entries.Count;
                    }
                }));
                Assert.StartsWith("Open", Path.GetFileName(Assert.Single(Directory.GetFiles(sandbox.Logs, "*.xml"))));
            }
        }
    }
}
