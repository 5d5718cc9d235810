/// <summary>
/// The base of the USB HID transport: its open, send, idle and acknowledge steps, and the buffers
/// they share. hbo() is the message being sent and abp() its length; abk collects a reply, abl
/// counts its bytes and abq() gives the length of the last whole reply; abf (and abn()) tell that
/// the device is open.
/// </summary>
internal abstract class ReaderBase
{
    protected bool abf;
    protected byte[] abk;
    protected int abl;
    private byte[] outgoing = new byte[0];
    private int outgoingLength;
    private int replyLength;

    public abstract bool __n4a68b0bbec93da768b04de60();

    public abstract bool __n4a68b0bbec93da768b04de60(bool last, int nextTimeout);

    public abstract bool __n4a68b0bbec93da768b04de60(int idleTimeOut);

    public abstract void __n4a68b0bbec93da768b04de60(int remain, int current);

    public abstract void Disconnect();

    public abstract bool IsAvailable();

    internal bool abn()
    {
        return abf;
    }

    internal void abp(byte[] message)
    {
        outgoing = message;
        outgoingLength = message.Length;
    }

    /// <summary>
    /// Sets how many bytes of the message go out.
    /// </summary>
    internal void abp(int length)
    {
        outgoingLength = length;
    }

    internal int abp()
    {
        return outgoingLength;
    }

    internal byte[] hbo()
    {
        return outgoing;
    }

    internal void abq(int length)
    {
        replyLength = length;
    }

    internal int abq()
    {
        return replyLength;
    }
}
