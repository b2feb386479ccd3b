using NationalInstruments.UDC.Core.Configuration;
using NationalInstruments.UDC.Core.Logging;

namespace NationalInstruments.UDC.Core
{
    /// <summary>
    /// One collector's pass, run by the ExecutionCoordinator.
    /// </summary>
    public interface ICoordinatorStrategy
    {
        UdcApplicationType ApplicationType { get; }

        /// <summary>
        /// Only one pass holding this name runs at a time on the machine.
        /// </summary>
        string GlobalMutexName { get; }

        string Name { get; }

        /// <summary>
        /// Whether the coordinator writes a session log of its own around the pass.
        /// </summary>
        bool ShouldLogSession { get; }

        IConfig Config { get; }

        ExitCode Run(ILogger logger);
    }
}
