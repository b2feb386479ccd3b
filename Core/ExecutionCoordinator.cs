/*
 * Runs one collector pass at a time per machine. It takes a named global mutex without waiting,
 * opens a logger on the strategy's logging folder, and can frame the pass with a session header
 * and footer. It returns the strategy's exit code. The logger is disposed before the mutex is
 * released, and the release happens however the pass ends.
 */
using System.Threading;
using NationalInstruments.UDC.Core.Logging;

namespace NationalInstruments.UDC.Core
{
    /// <summary>
    /// Runs one strategy pass under its global mutex, inside the coordinator's own session log.
    /// </summary>
    public sealed class ExecutionCoordinator
    {
        private readonly ICoordinatorStrategy strategy;
        private readonly string bitness;

        public ExecutionCoordinator(ICoordinatorStrategy strategy, string bitness)
        {
            this.strategy = strategy;
            this.bitness = bitness;
        }

        public ExitCode Run()
        {
            // The Global\ prefix makes the name machine-wide across user sessions on Windows.
            using (var mutex = new Mutex(false, @"Global\" + strategy.GlobalMutexName))
            {
                // Another pass holds the mutex: this one does nothing.
                if (!mutex.WaitOne(0))
                {
                    return ExitCode.AnotherInstanceRunning;
                }

                // The try begins only once the mutex is owned, because releasing an unowned mutex
                // would throw.
                try
                {
                    // The logger is created even when no session is logged; without Start it drops
                    // rows, though the strategy may start sessions on it.
                    using (var logger = new NativeLogger(strategy.Config.GetLoggingDirectory()))
                    {
                        if (strategy.ShouldLogSession)
                        {
                            logger.Start(strategy.Name);
                            logger.LogSessionHeader(strategy.Name, strategy.GetType().Assembly.GetName().Version.ToString());
                            logger.Log("BITNESS", bitness);
                        }

                        // If Run throws, the footer is skipped and the exception leaves after the
                        // logger is closed and the mutex released.
                        ExitCode exitCode = strategy.Run(logger);
                        if (strategy.ShouldLogSession)
                        {
                            logger.LogSessionFooter();
                        }

                        return exitCode;
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }
    }
}
