/*
 * Describes the machine through portable runtime APIs. It logs the OS description and
 * architecture, the logical processor count and the memory the garbage collector reports as
 * available. Numbers are formatted with invariant culture, so every machine writes them alike.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using NationalInstruments.UDC.Core.Logging;

namespace NationalInstruments.UDC.Core.ComputerInfo.Wmi
{
    /// <summary>
    /// Rows about the computer, read through .NET's portable APIs as there is no WMI here.
    /// </summary>
    public sealed class WmiComputerInfoLogger : IComputerInfoLogger
    {
        private readonly ILogger logger;

        public WmiComputerInfoLogger(ILogger logger)
        {
            this.logger = logger;
        }

        public void LogComputerInfo()
        {
            logger.Log("OS", RuntimeInformation.OSDescription);
            logger.Log("OS_ARCHITECTURE", RuntimeInformation.OSArchitecture.ToString());
            logger.Log("PROCESSOR_COUNT", Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture));
            // The value is in bytes, as reported by the garbage collector's memory info.
            logger.Log("TOTAL_MEMORY", GC.GetGCMemoryInfo().TotalAvailableMemoryBytes.ToString(CultureInfo.InvariantCulture));
        }
    }
}
