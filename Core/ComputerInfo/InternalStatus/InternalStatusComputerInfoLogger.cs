/*
 * Writes the config's status into the logger's open session as rows. Each scheduled upload gives
 * one NEXT_UPLOAD_TIME_ row, then each internal status entry gives one row under its own name. It
 * only reads the config, so PENDING values appear only after the status updater has stored them.
 */
using System.Globalization;
using NationalInstruments.UDC.Core.Configuration;
using NationalInstruments.UDC.Core.Logging;

namespace NationalInstruments.UDC.Core.ComputerInfo.InternalStatus
{
    /// <summary>
    /// Rows of the config's status: each next upload time, then each internal status value.
    /// </summary>
    public sealed class InternalStatusComputerInfoLogger : IComputerInfoLogger
    {
        private readonly ILogger logger;
        private readonly IConfig config;

        public InternalStatusComputerInfoLogger(ILogger logger, IConfig config)
        {
            this.logger = logger;
            this.config = config;
        }

        public void LogComputerInfo()
        {
            foreach (var nextUploadTime in config.NextUploadTimes)
            {
                // The row name is the key with the prefix added, so key Slcp gives
                // NEXT_UPLOAD_TIME_Slcp. The round-trip "o" format with invariant culture keeps
                // the full tick precision in a culture-free form.
                logger.Log("NEXT_UPLOAD_TIME_" + nextUploadTime.Key, nextUploadTime.Value.ToString("o", CultureInfo.InvariantCulture));
            }

            // Status keys are logged as they stand, so they must not clash with other row names in
            // the session.
            foreach (var status in config.InternalStatus)
            {
                logger.Log(status.Key, status.Value);
            }
        }
    }
}
