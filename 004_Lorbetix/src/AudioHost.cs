/// <summary>
/// The BBDevice engine (session manager). It is not in the tree yet; a later issue brings it. Until
/// then this holds only the member the built files call: fqz, the engine's error report, which
/// writes the report to the Logger until the engine routes it to the device callbacks.
/// </summary>
internal sealed partial class AudioHost
{
    internal void fqz(LogLevel level, string message)
    {
        Logger.WriteLog(string.Concat(level, " ", message));
    }
}
