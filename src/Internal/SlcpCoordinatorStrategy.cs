/*
 * Runs one collection pass: it first reads logged sessions and passes them to the Smartflow
 * processor for telemetry. Then, when the upload time has passed or a test mode asks for it, it
 * writes a system-information session through four computer-info loggers, zips the logging
 * directory and uploads the archives. Every collaborator can be injected through the internal
 * constructor, and the defaults are built from the same IConfig. The constructor wraps the info
 * loggers in kill-switch decorators that read Config at call time. Run's return value comes only
 * from the telemetry step, while upload failures are logged and passed on to the upload schedule.
 */
using NationalInstruments.UDC.Core;
using NationalInstruments.UDC.Core.Configuration;
using NationalInstruments.UDC.Core.ComputerInfo;
using NationalInstruments.UDC.Core.ComputerInfo.InternalStatus;
using NationalInstruments.UDC.Core.ComputerInfo.UserInfo;
using NationalInstruments.UDC.Core.ComputerInfo.Wmi;
using NationalInstruments.UDC.Core.Logging;
using NationalInstruments.UDC.Core.Uploading;
using NationalInstruments.UDC.Core.Zipping;
using NationalInstruments.UDC.Slcp.LogReader.Internal;
using NationalInstruments.UDC.Slcp.Smartflow.Internal;
using System;
using System.Collections.Generic;

namespace NationalInstruments.UDC.Slcp.Internal
{
    internal sealed class SlcpCoordinatorStrategy : ICoordinatorStrategy
    {
        /// <summary>
        /// Passed to the default logger and config, and reported through the explicit
        /// ICoordinatorStrategy.ApplicationType property.
        /// </summary>
        private const UdcApplicationType ApplicationType = UdcApplicationType.Test;
        /// <summary>
        /// Client identifier sent with every archive upload in UploadLogs.
        /// </summary>
        private const string ClientId = "slcp-4";

        /// <summary>
        /// Session name written into the header of the system-info log in LogPerUploadLogs; the
        /// processor's ClientBlacklist holds the same string.
        /// </summary>
        public static string SystemLoggerName { get; } = "SYSTEM_INFO";

        /// <summary>
        /// Constant name exposed to the coordinator through ICoordinatorStrategy.GlobalMutexName,
        /// so every instance reports the same value.
        /// </summary>
        public static string GlobalMutexName
        {
            get
            {
                return "4B97842E-79C6-4b17-97FF-8AB430988B41";
            }
        }

        /// <summary>
        /// Folders whose presence the path-presence logger reports: the same install folder under
        /// both program-file roots, on drives C and D.
        /// </summary>
        private readonly string[] ceipPaths = new string[]
        {
            @"C:\Program Files\National Instruments\Shared\CEIP",
            @"C:\Program Files (x86)\National Instruments\Shared\CEIP",
            @"D:\Program Files\National Instruments\Shared\CEIP",
            @"D:\Program Files (x86)\National Instruments\Shared\CEIP"
        };

        private readonly ILogger systemLogger;
        private readonly IDirectoryUploader directoryUploader;
        private readonly IDirectoryZipper directoryZipper;
        private readonly IComputerInfoLogger wmiComputerInfoLogger;
        private readonly IComputerInfoLogger internalStatusComputerInfoLogger;
        private readonly IComputerInfoLogger userInfoComputerInfoLogger;
        private readonly IComputerInfoLogger pathPresenceComputerInfoLogger;
        private readonly ILogReader logReader;
        private readonly ISmartflowProcessor smartflowProcessor;

        /// <summary>
        /// Production constructor: builds the native logger and config for the test application
        /// type, and leaves every other collaborator to the internal constructor's defaults.
        /// </summary>
        public SlcpCoordinatorStrategy()
            : this(
                new NativeLogger(ApplicationType),
                new Config(ApplicationType))
        {
        }

        /// <summary>
        /// Each null optional argument is replaced by a default built from config and systemLogger.
        /// Defaults are created before the decorators are applied, so injected loggers get the same
        /// wrapping as the defaults.
        /// </summary>
        internal SlcpCoordinatorStrategy(
            ILogger systemLogger,
            IConfig config,
            IDirectoryZipper directoryZipper = null,
            IDirectoryUploader directoryUploader = null,
            IInternalStatusUpdater internalStatusUpdater = null,
            IComputerInfoLogger wmi = null,
            IComputerInfoLogger internalStatus = null,
            IComputerInfoLogger userInfo = null,
            IComputerInfoLogger pathPresence = null,
            ILogReader logReader = null,
            ISmartflowProcessor smartflowProcessor = null)
        {
            Config = config;
            this.directoryUploader = directoryUploader ?? new DirectoryUploader(Config);
            this.directoryZipper = directoryZipper ?? new DirectoryZipper(Config);

            // The updater is not stored; it only supplies the prepare action for the
            // internal-status logger.
            internalStatusUpdater = internalStatusUpdater ?? new InternalStatusUpdater(Config, systemLogger);

            wmi = wmi ?? new WmiComputerInfoLogger(systemLogger);
            internalStatus = internalStatus ?? new InternalStatusComputerInfoLogger(systemLogger, Config);
            userInfo = userInfo ?? new UserComputerInfoLogger(systemLogger);
            pathPresence = pathPresence ?? new PathPresenceComputerInfoLogger(systemLogger, ceipPaths);

            this.logReader = logReader ?? new LogReader.Internal.LogReader();
            this.smartflowProcessor = smartflowProcessor ?? new SmartflowProcessor();

            // The kill-switch lambdas read Config on every call, so a switch changed after
            // construction still takes effect.
            userInfo = new ComputerInfoLoggerKillSwitchDecorator(userInfo, () => Config.UserInfoKillSwitch);
            pathPresence = new ComputerInfoLoggerKillSwitchDecorator(pathPresence, () => Config.PathPresenceKillSwitch);
            wmi = new ComputerInfoLoggerKillSwitchDecorator(wmi, () => Config.WmiKillSwitch);

            // In this order the kill-switch decorator ends up outermost, with the prepare
            // decorator that carries UpdateInternalStatus inside it.
            internalStatus = new ComputerInfoLoggerPrepareActionDecorator(internalStatus, internalStatusUpdater.UpdateInternalStatus);
            internalStatus = new ComputerInfoLoggerKillSwitchDecorator(internalStatus, () => Config.InternalStatusKillSwitch);

            this.systemLogger = systemLogger;
            this.wmiComputerInfoLogger = wmi;
            this.internalStatusComputerInfoLogger = internalStatus;
            this.userInfoComputerInfoLogger = userInfo;
            this.pathPresenceComputerInfoLogger = pathPresence;
        }

        UdcApplicationType ICoordinatorStrategy.ApplicationType
        {
            get
            {
                return ApplicationType;
            }
        }

        string ICoordinatorStrategy.GlobalMutexName
        {
            get
            {
                return GlobalMutexName;
            }
        }

        public string Name
        {
            get
            {
                return "SlcpCoordinator";
            }
        }

        // Log session info for this coordinator
        public bool ShouldLogSession
        {
            get { return true; }
        }

        /// <summary>
        /// Assigned first in the constructor, because the default uploader, zipper, updater and
        /// loggers all read it.
        /// </summary>
        public IConfig Config { get; }

        /// <summary>
        /// Telemetry runs first, and its outcome is the exit code returned. Per-upload system info
        /// is logged when the upload time has passed or the test mode is Zip or Both. The directory
        /// is zipped on every run.
        /// </summary>
        public ExitCode Run(ILogger udcLogger)
        {
            ExitCode exitCode = TrySendSmartFlow(udcLogger);

            string loggingDirectory = Config.GetLoggingDirectory();
            var testMode = Config.GetTestMode();
            // The empty second key selects the general upload schedule, kept apart from the
            // telemetry schedule keyed with SF.
            bool uploadTime = DateTime.Now > Config.GetNextUploadTime("Slcp", string.Empty);
            if (uploadTime || testMode == TestMode.Zip || testMode == TestMode.Both)
            {
                LogPerUploadLogs();
            }

            directoryZipper.Zip(loggingDirectory);

            // Example: if the time has not passed and the mode is Zip, logs are written and zipped
            // but this block is skipped. If the time has passed and the mode is Zip, the outer
            // test passes but the inner check still blocks the upload.
            if (uploadTime || testMode == TestMode.Both)
            {
                if (testMode != TestMode.Zip)
                {
                    UploadLogs(udcLogger, loggingDirectory);
                }
            }
            return exitCode;
        }

        private ExitCode TrySendSmartFlow(ILogger udcLogger)
        {
            // -2 marks a failure while sending telemetry.
            ExitCode exitCode = ExitCode.Success;
            // Any exception from reading or sending sessions is logged here rather than thrown, so
            // the zip and upload steps in Run still execute.
            try
            {
                if (!Config.SFKillSwitch)
                {
                    SendSmartflow(udcLogger);
                }
            }
            catch (Exception e)
            {
                exitCode = (ExitCode)(-2);
                udcLogger.LogException(Name + ": SendSmartflow", e);
            }
            return exitCode;
        }

        private void SendSmartflow(ILogger udcLogger)
        {
            // Sessions are read and processed on every run; the telemetry schedule only decides
            // whether they are also sent.
            bool doUpload = DateTime.Now > Config.GetNextUploadTime("Slcp", "SF");

            string loggingDirectory = Config.GetLoggingDirectory();
            IEnumerable<Slcp.LogReader.SlcpData> logData = logReader.ReadSessions(loggingDirectory, udcLogger);
            // The schedule moves forward by one day only when the processor reports a send, so an
            // unsent run keeps doUpload true for the next run.
            if (smartflowProcessor.ProcessSessions(Config.SfServer, loggingDirectory, logData, doUpload, udcLogger))
            {
                Config.SetNextUploadTime("Slcp", true, SmartflowProcessor.DefaultUploadTimeIncrement, "SF");
            }
        }

        /// <summary>
        /// System-info logging is off when its own switch is set, or when all four per-logger
        /// switches are set and there would be nothing to log.
        /// </summary>
        private bool SystemInfoLogKillSwitchEnabled()
        {
            return Config.SystemInfoKillSwitch || (Config.UserInfoKillSwitch && Config.WmiKillSwitch && Config.InternalStatusKillSwitch && Config.PathPresenceKillSwitch);
        }

        private void LogPerUploadLogs()
        {
            // The logger is started, given a header, filled by the four info loggers in turn, then
            // given a footer and disposed, in that order.
            if (!SystemInfoLogKillSwitchEnabled())
            {
                systemLogger.Start(string.Empty);
                systemLogger.LogSessionHeader(SystemLoggerName, string.Empty);

                userInfoComputerInfoLogger.LogComputerInfo();
                pathPresenceComputerInfoLogger.LogComputerInfo();
                wmiComputerInfoLogger.LogComputerInfo();
                internalStatusComputerInfoLogger.LogComputerInfo();

                systemLogger.LogSessionFooter();
                systemLogger.Dispose();
            }
        }

        private void UploadLogs(ILogger udcLogger, string loggingDirectory)
        {
            bool uploadSuccessful = false;
            try
            {
                // Allows 102400 extra bytes above the configured maximum; for example, a limit of
                // 10485760 becomes 10588160.
                long maxZipSize = Config.GetMaxZipSize() + 102400L;
                int skippedZipFilesCount = directoryUploader.UploadAndDeleteArchivesInDirectory(loggingDirectory, Config.UploadServer, ClientId, maxZipSize);
                // Oversized archives are counted and reported as a warning, and the upload is
                // still treated as successful.
                if (skippedZipFilesCount != 0)
                {
                    udcLogger.LogWarning($"{skippedZipFilesCount} files exceeded {maxZipSize} bytes and were not uploaded.");
                }
                uploadSuccessful = true;
            }
            catch (Exception e)
            {
                uploadSuccessful = false;
                udcLogger.LogException("SlcpCoordinator: IDirectoryUploader.UploadAndDeleteArchivesInDirectory", e);
            }
            finally
            {
                // Runs whether or not the upload threw, and passes the result on so the config can
                // schedule the next attempt.
                Config.SetNextUploadTime("Slcp", uploadSuccessful);
            }
        }
    }
}
