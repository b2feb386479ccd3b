using System;

namespace NationalInstruments.UDC.Core.ComputerInfo
{
    /// <summary>
    /// Skips the inner logger while its kill switch is on; the switch is asked on every call.
    /// </summary>
    public sealed class ComputerInfoLoggerKillSwitchDecorator : IComputerInfoLogger
    {
        private readonly IComputerInfoLogger inner;
        private readonly Func<bool> killSwitch;

        public ComputerInfoLoggerKillSwitchDecorator(IComputerInfoLogger inner, Func<bool> killSwitch)
        {
            this.inner = inner;
            this.killSwitch = killSwitch;
        }

        public void LogComputerInfo()
        {
            if (!killSwitch())
            {
                inner.LogComputerInfo();
            }
        }
    }
}
