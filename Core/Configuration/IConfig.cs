using System;
using System.Collections.Generic;

namespace NationalInstruments.UDC.Core.Configuration
{
    /// <summary>
    /// The collector's settings and the status it writes back beside them.
    /// </summary>
    public interface IConfig
    {
        string UploadServer { get; }
        string SfServer { get; }

        bool SystemInfoKillSwitch { get; }
        bool UserInfoKillSwitch { get; }
        bool PathPresenceKillSwitch { get; }
        bool WmiKillSwitch { get; }
        bool InternalStatusKillSwitch { get; }
        bool SFKillSwitch { get; }

        /// <summary>
        /// Next upload time per name + suffix.
        /// </summary>
        IDictionary<string, DateTime> NextUploadTimes { get; }

        /// <summary>
        /// The collector's own measured state, by name.
        /// </summary>
        IDictionary<string, string> InternalStatus { get; }

        /// <summary>
        /// The application type's own subfolder of the logging directory.
        /// </summary>
        string GetLoggingDirectory();

        TestMode GetTestMode();

        long GetMaxZipSize();

        /// <summary>
        /// A time never set is due.
        /// </summary>
        DateTime GetNextUploadTime(string name, string suffix);

        /// <summary>
        /// Success moves the time increment ticks from now (the upload interval setting when
        /// none is given); failure schedules a sooner retry. Saved at once.
        /// </summary>
        void SetNextUploadTime(string name, bool success, long? increment = null, string suffix = "");

        /// <summary>
        /// Writes the settings and the status back into the settings file.
        /// </summary>
        void Save();
    }
}
