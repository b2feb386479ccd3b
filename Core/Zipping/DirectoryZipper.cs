/*
 * Moves the folder's top-level .xml logs into .zip archives in the same folder. Each log is copied
 * into an entry named after it and deleted afterwards. A log that cannot be opened exclusively,
 * such as a session still being written, is skipped. A new archive starts once the current archive
 * file has reached the maximum size, so an archive can overrun it by one log.
 */
using System;
using System.IO;
using System.IO.Compression;
using NationalInstruments.UDC.Core.Configuration;

namespace NationalInstruments.UDC.Core.Zipping
{
    /// <summary>
    /// Archives the top-level .xml logs, starting a new archive once one reaches the maximum zip
    /// size, and deletes each log once archived. Archives and subfolders are left alone.
    /// </summary>
    public sealed class DirectoryZipper : IDirectoryZipper
    {
        private readonly IConfig config;

        public DirectoryZipper(IConfig config)
        {
            this.config = config;
        }

        public void Zip(string directory)
        {
            // With zero or less, every log gets its own archive, because each size check after the
            // first passes.
            long maxZipSize = config.GetMaxZipSize();
            FileStream archiveStream = null;
            ZipArchive archive = null;
            try
            {
                foreach (string logFile in Directory.GetFiles(directory, "*.xml"))
                {
                    FileStream log;
                    try
                    {
                        // FileShare.None fails while any other handle is open, including the
                        // logger's write handle.
                        log = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.None);
                    }
                    catch (IOException) // Still open for writing: left for the next pass
                    {
                        continue;
                    }

                    using (log)
                    {
                        // The check comes before the log is added: with a maximum of 1000 and the
                        // archive at 1200 bytes, the archive is closed and this log starts a new
                        // one.
                        if (archive != null && archiveStream.Length >= maxZipSize)
                        {
                            // Disposing writes the archive's central directory and closes
                            // archiveStream with it.
                            archive.Dispose();
                            archive = null;
                        }

                        if (archive == null)
                        {
                            // A fresh GUID name keeps new archives from clashing with archives
                            // already in the folder.
                            archiveStream = File.Create(Path.Combine(directory, Guid.NewGuid().ToString("N") + ".zip"));
                            archive = new ZipArchive(archiveStream, ZipArchiveMode.Create);
                        }

                        using (Stream entry = archive.CreateEntry(Path.GetFileName(logFile)).Open())
                        {
                            log.CopyTo(entry);
                        }
                    }

                    // Runs only after the log handle and the entry are closed; if the copy throws,
                    // the log stays and the exception leaves after the finally.
                    File.Delete(logFile);
                }
            }
            finally
            {
                // Finishes the last archive even when a step throws.
                archive?.Dispose();
            }
        }
    }
}
