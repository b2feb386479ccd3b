using System;
using System.Linq;

namespace NationalInstruments.UDC.Core.Helpers
{
    public static class ConsoleRunnerHelper
    {
        /// <summary>
        /// "32" or "64" as given in the arguments; without either, the running process's own
        /// bitness.
        /// </summary>
        public static string GetProcessBitness(string[] args)
        {
            return args.FirstOrDefault(arg => arg == "32" || arg == "64") ?? (Environment.Is64BitProcess ? "64" : "32");
        }
    }
}
