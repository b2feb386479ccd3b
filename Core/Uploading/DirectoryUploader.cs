using System;
using System.IO;
using System.Net.Http;
using NationalInstruments.UDC.Core.Configuration;

namespace NationalInstruments.UDC.Core.Uploading
{
    /// <summary>
    /// POSTs each archive to the server with the client id and file name in the query string.
    /// </summary>
    public sealed class DirectoryUploader : IDirectoryUploader
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// The server, client id and size ceiling come with each call; no other setting is read.
        /// </summary>
        public DirectoryUploader(IConfig config)
        {
        }

        public int UploadAndDeleteArchivesInDirectory(string directory, string server, string clientId, long maxSize)
        {
            int skippedCount = 0;
            foreach (string archive in Directory.GetFiles(directory, "*.zip"))
            {
                if (new FileInfo(archive).Length > maxSize)
                {
                    skippedCount++;
                    continue;
                }

                string uri = $"{server}?clientId={Uri.EscapeDataString(clientId)}&fileName={Uri.EscapeDataString(Path.GetFileName(archive))}";
                using (var request = new HttpRequestMessage(HttpMethod.Post, uri) { Content = new ByteArrayContent(File.ReadAllBytes(archive)) })
                using (HttpResponseMessage response = Client.Send(request))
                {
                    response.EnsureSuccessStatusCode();
                }

                File.Delete(archive);
            }

            return skippedCount;
        }
    }
}
