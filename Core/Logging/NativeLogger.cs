/*
 * Writes each session as its own .xml file in one folder. Start closes any open file and opens a
 * new one, named by the given text plus a fresh session id. Each Log call then appends one UDC
 * element line carrying the machine, the session and a row counter. Rows logged with no open file
 * are dropped. Dispose closes the current file, and Start may be called again afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using NationalInstruments.UDC.Core.Configuration;

namespace NationalInstruments.UDC.Core.Logging
{
    /// <summary>
    /// Writes sessions into the logging folder, one file per session and one UDC element per
    /// line; names and values are percent-encoded.
    /// </summary>
    public sealed class NativeLogger : ILogger
    {
        private readonly string directory;
        private readonly string machineId = Uri.EscapeDataString(Environment.MachineName);
        private StreamWriter writer;
        private string sessionId;
        /// <summary>
        /// Counts from zero within each session and resets on Start.
        /// </summary>
        private uint rowId;
        private DateTime started;

        public NativeLogger(UdcApplicationType applicationType)
            : this(new Config(applicationType).GetLoggingDirectory())
        {
        }

        internal NativeLogger(string directory)
        {
            this.directory = directory;
        }

        public void Start(string name)
        {
            // Closes the previous session's file first, so one logger can write several sessions
            // in turn.
            Dispose();
            Directory.CreateDirectory(directory);
            // The N format gives 32 hex digits without dashes; they follow the name directly in
            // the file name, and CreateNew throws if that file already exists.
            sessionId = Guid.NewGuid().ToString("N");
            rowId = 0;
            started = DateTime.UtcNow;

            // Others may read the session while it is written, but the zipper cannot take it.
            var stream = new FileStream(Path.Combine(directory, name + sessionId + ".xml"), FileMode.CreateNew, FileAccess.Write, FileShare.Read);
            // AutoFlush pushes every row to the file as it is logged, so readers see rows at once.
            writer = new StreamWriter(stream) { AutoFlush = true };
        }

        public void LogSessionHeader(string clientId, string clientVersion)
        {
            Log("CLIENT_ID", clientId);
            Log("CLIENT_VERSION", clientVersion);
            Log("CLIENT_PATH", Environment.ProcessPath);
        }

        public void LogSessionFooter()
        {
            // Whole seconds, truncated, so 2.9 seconds logs as 2.
            Log("SESSION_DURATION", ((long)(DateTime.UtcNow - started).TotalSeconds).ToString(CultureInfo.InvariantCulture));
        }

        public void LogException(string source, Exception exception)
        {
            Log("EXCEPTION", source + ": " + exception);
        }

        public void LogWarning(string message)
        {
            Log("WARNING", message);
        }

        public void Log(string name, string value)
        {
            long time = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // EscapeDataString percent-encodes quotes, angle brackets and spaces, so a value
            // cannot break out of its attribute. A null value logs as empty. The row id advances
            // even when the row is dropped.
            writer?.WriteLine($"<UDC mid=\"{machineId}\" sid=\"{sessionId}\" rid=\"{rowId++}\" name=\"{Uri.EscapeDataString(name)}\" value=\"{Uri.EscapeDataString(value ?? string.Empty)}\" time=\"{time}\"/>");
        }

        public string DecodeValue(string value)
        {
            return Uri.UnescapeDataString(value);
        }

        public void Dispose()
        {
            writer?.Dispose();
            writer = null;
        }
    }
}
