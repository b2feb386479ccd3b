namespace NationalInstruments.UDC.Core
{
    /// <summary>
    /// The kind of collector; it names the collector's own subfolder of the logging directory.
    /// </summary>
    public enum UdcApplicationType
    {
        Test
    }
}
