/// <summary>
/// Hands the bytes of a session to the SessionHandler registered with it, which passes them on to
/// its AudioSink as received data.
/// </summary>
internal sealed class SessionManager
{
    private SessionHandler handler;

    internal void RegisterHandler(SessionHandler sessionHandler)
    {
        handler = sessionHandler;
    }

    internal void DeliverBytes(byte[] data)
    {
        if (handler != null)
        {
            handler.SendBytes(data);
        }
    }
}
