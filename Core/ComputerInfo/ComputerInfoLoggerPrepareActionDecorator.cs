/*
 * Wraps another computer-info logger so that a prepare action runs before it on every call. If the
 * action throws, the inner logger is not reached.
 */
using System;

namespace NationalInstruments.UDC.Core.ComputerInfo
{
    /// <summary>
    /// Runs the prepare action before the inner logger.
    /// </summary>
    public sealed class ComputerInfoLoggerPrepareActionDecorator : IComputerInfoLogger
    {
        private readonly IComputerInfoLogger inner;
        private readonly Action prepare;

        public ComputerInfoLoggerPrepareActionDecorator(IComputerInfoLogger inner, Action prepare)
        {
            this.inner = inner;
            this.prepare = prepare;
        }

        public void LogComputerInfo()
        {
            // The order matters: the inner logger's rows see whatever state this action set up.
            prepare();
            inner.LogComputerInfo();
        }
    }
}
