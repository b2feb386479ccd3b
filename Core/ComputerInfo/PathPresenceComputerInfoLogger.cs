/*
 * Logs one PATH_PRESENCE row per configured path, valued as the path, a bar, then True or False,
 * e.g. logs|True. Directory.Exists gives False for a file, a missing path or one that cannot be
 * accessed, so only reachable folders log True.
 */
using System.IO;
using NationalInstruments.UDC.Core.Logging;

namespace NationalInstruments.UDC.Core.ComputerInfo
{
    /// <summary>
    /// One PATH_PRESENCE row a path: the path, then whether it exists.
    /// </summary>
    public sealed class PathPresenceComputerInfoLogger : IComputerInfoLogger
    {
        private readonly ILogger logger;
        private readonly string[] paths;

        public PathPresenceComputerInfoLogger(ILogger logger, string[] paths)
        {
            this.logger = logger;
            this.paths = paths;
        }

        public void LogComputerInfo()
        {
            foreach (string path in paths)
            {
                logger.Log("PATH_PRESENCE", path + "|" + Directory.Exists(path));
            }
        }
    }
}
