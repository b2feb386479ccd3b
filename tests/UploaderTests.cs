/*
 * Checks DirectoryUploader against the StandInServer. With a 1000-byte limit, only the 3-byte
 * archive is uploaded and deleted, while the 2000-byte archive stays and is counted in the return
 * value. A second call to a path the server does not serve shows that a failed upload throws and
 * deletes nothing.
 */
using System.IO;
using System.Net.Http;
using NationalInstruments.UDC.Core.Uploading;
using Xunit;

namespace Tests
{
    public class UploaderTests
    {
        [Fact]
        public void UploadsAndDeletesArchivesUpToTheSizeAndCountsTheRest()
        {
            using (var sandbox = new Sandbox())
            {
                string small = Path.Combine(sandbox.Logs, "small.zip");
                string large = Path.Combine(sandbox.Logs, "large.zip");
                File.WriteAllBytes(small, new byte[] { 1, 2, 3 });
                File.WriteAllBytes(large, new byte[2000]);
                var uploader = new DirectoryUploader(sandbox.Config);

                // The last argument is the size limit. "slcp-4" becomes the folder under upload
                // where the server saves the file.
                Assert.Equal(1, uploader.UploadAndDeleteArchivesInDirectory(sandbox.Logs, sandbox.Config.UploadServer, "slcp-4", 1000));

                string received = Assert.Single(sandbox.Received("upload/slcp-4"));
                Assert.Equal("small.zip", Path.GetFileName(received));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(received));
                Assert.Equal(new[] { large }, sandbox.Archives());

                // A path the server does not serve answers 404: the upload throws and the archive stays.
                Assert.Throws<HttpRequestException>(() => uploader.UploadAndDeleteArchivesInDirectory(sandbox.Logs, sandbox.Server + "/nowhere", "slcp-4", 5000));
                Assert.Equal(new[] { large }, sandbox.Archives());
            }
        }
    }
}
