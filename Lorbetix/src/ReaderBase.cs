/// <summary>
/// The base of the USB HID transport: its open, send, idle and acknowledge steps, and the buffers
/// they share: the message being sent and its length, the reply being collected and its length, and
/// whether the device is open.
/// </summary>
internal abstract class ReaderBase
{
    protected bool isOpen;
    protected byte[] replyBuffer;
    protected int receivedLength;
    private byte[] outgoing = new byte[0];
    private int outgoingLength;
    private int replyLength;

    public abstract bool Connect();

    public abstract bool SendMessage(bool last, int nextTimeout);

    public abstract bool WaitForIdle(int idleTimeOut);

    public abstract void SendAcknowledgement(int remain, int current);

    public abstract void Disconnect();

    public abstract bool IsAvailable();

    internal bool IsOpen()
    {
        return isOpen;
    }

    internal void SetMessage(byte[] message)
    {
        outgoing = message;
        outgoingLength = message.Length;
    }

    /// <summary>
    /// Sets how many bytes of the message go out.
    /// </summary>
    internal void SetMessageLength(int length)
    {
        outgoingLength = length;
    }

    internal int GetMessageLength()
    {
        return outgoingLength;
    }

    internal byte[] GetMessage()
    {
        return outgoing;
    }

    internal void SetReplyLength(int length)
    {
        replyLength = length;
    }

    internal int GetReplyLength()
    {
        return replyLength;
    }
}
