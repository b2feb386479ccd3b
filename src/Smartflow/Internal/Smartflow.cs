/*
 * Thin wrapper over the native telemetry calls that turns every non-zero return into a
 * NotSupportedException naming the call and the code. A record is opened with Start, filled with
 * Log calls, and closed with Stop, which can also send the stored data.
 */
using System;

namespace NationalInstruments.UDC.Slcp.Smartflow.Internal
{
    internal sealed class Smartflow : ISmartflow
    {
        public void Start(string serverUrl, string productName, string productVersion, string storagePath)
        {
            CheckErrorCode(NativeMethods.InitializePhdl(serverUrl, productName, productVersion, storagePath), "NativeMethods.InitializePhdl");
        }

        public void Log(NativeMethods.FieldName fieldName, string data)
        {
            CheckErrorCode(NativeMethods.LogField((int) fieldName, data), "NativeMethods.LogField");
        }

        public void Stop(bool upload)
        {
            CheckErrorCode(NativeMethods.ClosePhdl(), "NativeMethods.ClosePhdl");
            // The send is attempted only when requested and only after closing succeeds, since a
            // failed close throws before this point.
            if (upload)
            {
                CheckErrorCode(NativeMethods.ForceSendData(), "NativeMethods.ForceSendData");
            }
        }

        internal void CheckErrorCode(int errorCode, string source)
        {
            var code = (NativeMethods.ErrorCode) errorCode;
            if (code != NativeMethods.ErrorCode.Success)
            {
                throw new NotSupportedException($"SF Error in {source}: {code}");
            }
        }
    }
}
