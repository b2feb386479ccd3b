/*
 * Loads the collector's settings by copying the JSON values of a settings file onto this object's
 * public properties. Save writes the whole object back the same way, so settings and status share
 * one file. Upload scheduling keys NextUploadTimes by name plus suffix, and SetNextUploadTime
 * updates the map and saves at once. The logging folder path joins the configured directory with
 * the application type's name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace NationalInstruments.UDC.Core.Configuration
{
    /// <summary>
    /// Reads settings.json beside the program; every public property is a setting or status
    /// value of that file.
    /// </summary>
    public sealed class Config : IConfig
    {
        internal const string SettingsFileName = "settings.json";

        /// <summary>
        /// A failed upload is tried again after an hour.
        /// </summary>
        internal const long RetryUploadTimeIncrement = TimeSpan.TicksPerHour;

        private readonly UdcApplicationType applicationType;
        private readonly string settingsFile;

        /// <summary>
        /// Reads settings.json from the program's base folder; a missing or malformed file throws
        /// here.
        /// </summary>
        public Config(UdcApplicationType applicationType)
            : this(applicationType, Path.Combine(AppContext.BaseDirectory, SettingsFileName))
        {
        }

        /// <summary>
        /// Takes any settings path. PopulateObject fills only the properties named in the JSON, so
        /// properties the file lacks keep their defaults.
        /// </summary>
        internal Config(UdcApplicationType applicationType, string settingsFile)
        {
            this.applicationType = applicationType;
            this.settingsFile = settingsFile;
            JsonConvert.PopulateObject(File.ReadAllText(settingsFile), this);
        }

        /// <summary>
        /// Relative to the program's folder unless absolute.
        /// </summary>
        public string LoggingDirectory { get; set; }
        public string UploadServer { get; set; }
        public string SfServer { get; set; }
        public long MaxZipSize { get; set; }
        public TestMode TestMode { get; set; }

        public bool SystemInfoKillSwitch { get; set; }
        public bool UserInfoKillSwitch { get; set; }
        public bool PathPresenceKillSwitch { get; set; }
        public bool WmiKillSwitch { get; set; }
        public bool InternalStatusKillSwitch { get; set; }
        public bool SFKillSwitch { get; set; }

        /// <summary>
        /// The log upload interval in 100 nanosecond ticks.
        /// </summary>
        public long DefaultUploadTimeIncrement { get; set; }

        /// <summary>
        /// These maps are created here, so a file without these keys still yields empty, usable
        /// maps.
        /// </summary>
        public IDictionary<string, DateTime> NextUploadTimes { get; set; } = new Dictionary<string, DateTime>();
        public IDictionary<string, string> InternalStatus { get; set; } = new Dictionary<string, string>();

        public string GetLoggingDirectory()
        {
            // GetFullPath with a base resolves a relative setting against the program folder and
            // leaves an absolute one as it is. For example, Logs with type Test gives
            // <base>/Logs/Test. A null LoggingDirectory throws.
            return Path.Combine(Path.GetFullPath(LoggingDirectory, AppContext.BaseDirectory), applicationType.ToString());
        }

        public TestMode GetTestMode()
        {
            return TestMode;
        }

        public long GetMaxZipSize()
        {
            return MaxZipSize;
        }

        public DateTime GetNextUploadTime(string name, string suffix)
        {
            // An unknown key yields DateTime.MinValue, which is earlier than any current time, so
            // that upload counts as due.
            return NextUploadTimes.TryGetValue(name + suffix, out DateTime time) ? time : DateTime.MinValue;
        }

        public void SetNextUploadTime(string name, bool success, long? increment = null, string suffix = "")
        {
            // Success uses the given increment, or else the interval setting; failure always waits
            // one hour. For example, a null increment with DefaultUploadTimeIncrement 864000000000
            // gives now plus one day.
            long ticks = success ? increment ?? DefaultUploadTimeIncrement : RetryUploadTimeIncrement;
            NextUploadTimes[name + suffix] = DateTime.Now.AddTicks(ticks);
            Save();
        }

        public void Save()
        {
            // Overwrites the whole file with every public property, indented; the constants and
            // private fields are not written.
            File.WriteAllText(settingsFile, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
