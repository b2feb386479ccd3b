namespace NationalInstruments.UDC.Core.ComputerInfo
{
    /// <summary>
    /// Writes rows about this computer into the session of the logger it was given.
    /// </summary>
    public interface IComputerInfoLogger
    {
        void LogComputerInfo();
    }
}
