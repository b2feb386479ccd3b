namespace NationalInstruments.UDC.Core.ComputerInfo.InternalStatus
{
    public interface IInternalStatusUpdater
    {
        /// <summary>
        /// Measures the collector's own state into the config's internal status and saves it.
        /// </summary>
        void UpdateInternalStatus();
    }
}
