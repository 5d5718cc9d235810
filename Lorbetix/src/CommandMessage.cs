using System;

/// <summary>
/// One reader frame of the TLV protocol: the command byte, the status byte, the channel byte, the
/// payload length (two bytes, high first), the TLV payload, and the Checksum2 byte over all that
/// comes before it. Outgoing frames carry DefaultFlag as their status.
/// </summary>
internal sealed class CommandMessage
{
    private byte[] command;
    private byte status;
    private byte channel;
    private byte[] data;

    /// <summary>
    /// Reads a received frame. The caller has checked its length and checksum; a shorter packet
    /// gives what it holds.
    /// </summary>
    internal CommandMessage(byte[] packet)
    {
        command = new byte[] { packet.Length > 0 ? packet[0] : (byte)0 };
        status = packet.Length > 1 ? packet[1] : (byte)0;
        channel = packet.Length > 2 ? packet[2] : (byte)0;
        int length = packet.Length > 4 ? Math.Min((packet[3] << 8) | packet[4], packet.Length - 5) : 0;
        data = new byte[length];
        Array.Copy(packet, Math.Min(5, packet.Length), data, 0, length);
    }

    internal CommandMessage(byte[] command, byte flag, byte channel, byte[] data)
    {
        this.command = command;
        this.status = flag;
        this.channel = channel;
        this.data = data ?? new byte[0];
    }

    internal byte[] GetCommand()
    {
        return command;
    }

    internal ResponseStatus GetStatus()
    {
        return (ResponseStatus)status;
    }

    internal byte GetChannel()
    {
        return channel;
    }

    internal byte[] GetData()
    {
        return data;
    }

    /// <summary>
    /// A copy, so a resend can take another channel while the original keeps its own.
    /// </summary>
    internal CommandMessage Clone()
    {
        return new CommandMessage(command, status, channel, data);
    }

    internal void SetChannel(byte code)
    {
        channel = code;
    }

    internal byte[] ToBytes()
    {
        byte[] frame = new byte[data.Length + 6];
        frame[0] = command[0];
        frame[1] = status;
        frame[2] = channel;
        frame[3] = (byte)(data.Length >> 8);
        frame[4] = (byte)data.Length;
        Array.Copy(data, 0, frame, 5, data.Length);
        byte[] header = new byte[frame.Length - 1];
        Array.Copy(frame, header, header.Length);
        frame[frame.Length - 1] = Checksum2.Compute(header);
        return frame;
    }
}
