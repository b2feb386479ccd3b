using System;

namespace NationalInstruments.UDC.Core.Logging
{
    /// <summary>
    /// Writes one session log: Start, the header, rows, the footer, then Dispose.
    /// </summary>
    public interface ILogger : IDisposable
    {
        /// <summary>
        /// Opens a new session, with a new session id, in a file whose name starts with the given
        /// text.
        /// </summary>
        void Start(string name);

        /// <summary>
        /// Writes the CLIENT_ID, CLIENT_VERSION and CLIENT_PATH rows.
        /// </summary>
        void LogSessionHeader(string clientId, string clientVersion);

        /// <summary>
        /// Writes the SESSION_DURATION row, in seconds since Start.
        /// </summary>
        void LogSessionFooter();

        void LogException(string source, Exception exception);

        void LogWarning(string message);

        /// <summary>
        /// Writes one row; rows before Start are dropped.
        /// </summary>
        void Log(string name, string value);

        /// <summary>
        /// Undoes the encoding of a row's name or value.
        /// </summary>
        string DecodeValue(string value);
    }
}
