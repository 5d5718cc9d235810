/// <summary>
/// What the emvswipe engine's links carry: a command byte and a status. Frame (a command with
/// data) and InboundEvent (a bare status) build on it; ToWireBytes gives the message's bytes
/// in the wire frame the wisepad links also use (OutgoingFrame.Wrap).
/// </summary>
internal abstract class OutboundMessage
{
    private readonly byte command;

    private readonly int status;

    protected OutboundMessage(byte command, int status)
    {
        this.command = command;
        this.status = status;
    }

    internal byte GetCommand()
    {
        return command;
    }

    internal int GetStatus()
    {
        return status;
    }

    internal abstract byte[] ToWireBytes();
}
