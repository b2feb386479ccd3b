using System.Collections.Generic;

namespace NationalInstruments.UDC.Core.Helpers
{
    /// <summary>
    /// The file system calls of the log reader and the telemetry processor.
    /// </summary>
    public interface IFileHelper
    {
        /// <summary>
        /// The top-level files of the directory.
        /// </summary>
        IEnumerable<string> EnumerateFilesInDirectory(string directory);

        /// <summary>
        /// All lines of the file, read at once.
        /// </summary>
        IEnumerable<string> ReadFile(string path);

        void CreateDirectory(string directory);
    }
}
