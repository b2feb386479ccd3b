namespace NationalInstruments.UDC.Core.Uploading
{
    public interface IDirectoryUploader
    {
        /// <summary>
        /// Uploads and deletes each .zip archive of the folder that is no larger than maxSize,
        /// and returns how many larger ones were left. A failed upload throws.
        /// </summary>
        int UploadAndDeleteArchivesInDirectory(string directory, string server, string clientId, long maxSize);
    }
}
