namespace NationalInstruments.UDC.Core
{
    /// <summary>
    /// Process exit codes. A strategy may return other values cast to this type (-2 for a failed
    /// telemetry pass).
    /// </summary>
    public enum ExitCode
    {
        Success = 0,
        AnotherInstanceRunning = 1
    }
}
