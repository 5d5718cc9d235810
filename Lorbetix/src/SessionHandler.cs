/// <summary>
/// Registers itself with the given SessionManager during construction. SendBytes hands byte arrays
/// to the AudioSink's OnMessageReceived. SendText and OnStarted do nothing, and Close only sets the
/// closed flag and returns 0.
/// </summary>
internal sealed class SessionHandler : MessageHandlerBase
{
    private AudioSink audioSink;
    private SessionManager sessionManager;
    private bool closed;
    private readonly bool flag;

    internal SessionHandler(AudioSink sink, SessionManager manager)
    {
        this.audioSink = sink;
        this.sessionManager = manager;
        manager.RegisterHandler(this);
    }

    internal void SendText(string text)
    {
    }

    internal override void OnStarted()
    {
    }

    internal void SendBytes(byte[] data)
    {
        audioSink.OnMessageReceived(data);
    }

    internal override int Close()
    {
        this.closed = true;
        return 0;
    }
}
