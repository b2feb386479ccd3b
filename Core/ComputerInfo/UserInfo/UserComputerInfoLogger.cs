/*
 * Logs four rows about the running process's user settings: the culture name, the UI culture name,
 * the local time zone id and whether the process runs interactively. The values are read on each
 * call, so a culture changed on the calling thread shows up in the rows.
 */
using System;
using System.Globalization;
using NationalInstruments.UDC.Core.Logging;

namespace NationalInstruments.UDC.Core.ComputerInfo.UserInfo
{
    /// <summary>
    /// Rows about the user's environment on this machine.
    /// </summary>
    public sealed class UserComputerInfoLogger : IComputerInfoLogger
    {
        private readonly ILogger logger;

        public UserComputerInfoLogger(ILogger logger)
        {
            this.logger = logger;
        }

        public void LogComputerInfo()
        {
            logger.Log("USER_CULTURE", CultureInfo.CurrentCulture.Name);
            logger.Log("USER_UI_CULTURE", CultureInfo.CurrentUICulture.Name);
            logger.Log("USER_TIME_ZONE", TimeZoneInfo.Local.Id);
            // A bool prints as True or False whatever the culture.
            logger.Log("USER_INTERACTIVE", Environment.UserInteractive.ToString());
        }
    }
}
