/*
 * Declares a session logger: start against a server and storage path, log fields keyed by
 * NativeMethods.FieldName, and stop with an upload flag.
 */
namespace NationalInstruments.UDC.Slcp.Smartflow.Internal
{
    internal interface ISmartflow
    {
        void Start(string serverUrl, string productName, string productVersion, string storagePath);
        void Log(NativeMethods.FieldName fieldName, string data);
        void Stop(bool upload);
    }
}
