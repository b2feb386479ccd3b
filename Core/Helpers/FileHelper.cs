/*
 * Passes each file helper call straight to System.IO. ReadFile loads every line at once, while
 * EnumerateFilesInDirectory yields names as they are iterated.
 */
using System.Collections.Generic;
using System.IO;

namespace NationalInstruments.UDC.Core.Helpers
{
    public sealed class FileHelper : IFileHelper
    {
        public IEnumerable<string> EnumerateFilesInDirectory(string directory)
        {
            return Directory.EnumerateFiles(directory);
        }

        public IEnumerable<string> ReadFile(string path)
        {
            return File.ReadAllLines(path);
        }

        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(directory);
        }
    }
}
