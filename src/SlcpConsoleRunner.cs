/*
 * Process entry point: takes the process bitness from the arguments, runs the execution
 * coordinator with the collector strategy, and returns its exit code as the process exit status.
 */
using NationalInstruments.UDC.Core;
using NationalInstruments.UDC.Core.Helpers;
using NationalInstruments.UDC.Slcp.Internal;

namespace NationalInstruments.UDC.Slcp
{
    public static class SlcpConsoleRunner
    {
        public static int Main(string[] args)
        {
            string bitness = ConsoleRunnerHelper.GetProcessBitness(args);
            ICoordinatorStrategy strategy = new SlcpCoordinatorStrategy();
            return (int)new ExecutionCoordinator(strategy, bitness).Run();
        }
    }
}
