namespace NationalInstruments.UDC.Core.Zipping
{
    public interface IDirectoryZipper
    {
        /// <summary>
        /// Moves the folder's top-level log files into .zip archives in the same folder.
        /// </summary>
        void Zip(string directory);
    }
}
