/*
 * Declares reading all sessions from a logs directory, reporting failures to the given logger.
 */
using System.Collections.Generic;
using NationalInstruments.UDC.Core.Logging;

namespace NationalInstruments.UDC.Slcp.LogReader.Internal
{
    internal interface ILogReader
    {
        IEnumerable<SlcpData> ReadSessions(string logsDirectory, ILogger exceptionLogger);
    }
}
