/// <summary>
/// A command with its data, sent by DeviceSession2 (status 0), or a data reply from the reader
/// (its status counts the frames of the same reply still to come). Body [command][status][data].
/// </summary>
internal sealed class Frame : OutboundMessage
{
    private readonly byte[] data;

    internal Frame(byte command, byte[] data) : this(command, 0, data)
    {
    }

    internal Frame(byte command, int status, byte[] data) : base(command, status)
    {
        this.data = data ?? new byte[0];
    }

    internal byte[] GetData()
    {
        return data;
    }

    internal override byte[] ToWireBytes()
    {
        byte[] body = new byte[data.Length + 2];
        body[0] = GetCommand();
        body[1] = (byte)GetStatus();
        data.CopyTo(body, 2);
        return OutgoingFrame.Wrap(body);
    }
}
