/// <summary>
/// The base of the handlers that feed an AudioSink from a side source: DiagnosticsLogger polls a
/// buffer between EnableDiagnostics and DisableDiagnostics, SessionHandler hands on a session's
/// bytes between OnStarted and Close.
/// </summary>
internal abstract class MessageHandlerBase
{
    internal virtual void EnableDiagnostics()
    {
    }

    internal virtual int DisableDiagnostics()
    {
        return 0;
    }

    internal virtual void OnStarted()
    {
    }

    internal virtual int Close()
    {
        return 0;
    }
}
