/*
 * Declares processing of merged sessions against a server URL and storage directory, with an
 * upload flag, returning a bool.
 */
using System.Collections.Generic;
using NationalInstruments.UDC.Core.Logging;
using NationalInstruments.UDC.Slcp.LogReader;

namespace NationalInstruments.UDC.Slcp.Smartflow.Internal
{
    internal interface ISmartflowProcessor
    {
        bool ProcessSessions(string serverUrl, string storageDirectory, IEnumerable<SlcpData> slcpData, bool upload,
            ILogger exceptionLogger);
    }
}
