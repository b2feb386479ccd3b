/*
 * Measures the collector's backlog, meaning the number and total size of the top-level files in
 * the application's logging folder. It stores both as invariant-culture strings under
 * PENDING_FILES and PENDING_BYTES in the config's internal status, then saves the settings file.
 * Any exception, such as a missing folder, goes to the logger instead of the caller.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using NationalInstruments.UDC.Core.Configuration;
using NationalInstruments.UDC.Core.Logging;

namespace NationalInstruments.UDC.Core.ComputerInfo.InternalStatus
{
    /// <summary>
    /// Counts the files and bytes waiting in the logging folder; a failure is logged, not thrown.
    /// </summary>
    public sealed class InternalStatusUpdater : IInternalStatusUpdater
    {
        private readonly IConfig config;
        private readonly ILogger logger;

        public InternalStatusUpdater(IConfig config, ILogger logger)
        {
            this.config = config;
            this.logger = logger;
        }

        public void UpdateInternalStatus()
        {
            try
            {
                // GetFiles is not recursive, so finished .zip archives count here but subfolders
                // do not.
                FileInfo[] files = new DirectoryInfo(config.GetLoggingDirectory()).GetFiles();
                config.InternalStatus["PENDING_FILES"] = files.Length.ToString(CultureInfo.InvariantCulture);
                config.InternalStatus["PENDING_BYTES"] = files.Sum(file => file.Length).ToString(CultureInfo.InvariantCulture);
                // If saving throws, the two values stay set in memory and can still be logged in
                // this run.
                config.Save();
            }
            catch (Exception e)
            {
                logger.LogException("InternalStatusUpdater: UpdateInternalStatus", e);
            }
        }
    }
}
