/// <summary>
/// A bare status for a command: the reader's answer that DeviceSession2.ProcessIncomingPacket
/// reads, or the engine's own acknowledgement (SendRawByte, SendStatusByte, SendEventByte).
/// </summary>
internal sealed class InboundEvent : OutboundMessage
{
    internal InboundEvent(byte command, int status) : base(command, status)
    {
    }

    internal override byte[] ToWireBytes()
    {
        return OutgoingFrame.Wrap(new byte[] { GetCommand(), (byte)GetStatus() });
    }
}
