using System.Collections.Generic;

/// <summary>
/// A wisepad frame: the request PaymentTerminal sends (status 0) or a data reply from the reader
/// (its status byte counts the frames of the same reply still to come). The body is
/// [command][status][payload]; while a device name is set (HasDeviceName), the status byte has bit 0x80 set
/// and [name length][name] comes before the payload. On the wire, over Bluetooth and USB alike, each
/// body (also a DerivedKeyProvider's bare [command][status]) travels as
/// [0x02][length hi][length lo][body][Checksum2 of the body]. These layouts are this project's: the
/// reader's own are not in the tree.
/// </summary>
internal sealed class OutgoingFrame : KeyDerivationBase
{
    internal static bool HasDeviceName;

    internal static byte[] DeviceName;

    private const byte Start = 0x02;

    private readonly byte[] data;

    internal OutgoingFrame(byte command, byte[] data) : this(command, 0, data)
    {
    }

    internal OutgoingFrame(byte command, byte status, byte[] data) : base(command, status)
    {
        this.data = data ?? new byte[0];
    }

    internal byte[] GetData()
    {
        return data;
    }

    internal override byte[] DeriveKey()
    {
        byte[] name = HasDeviceName && DeviceName != null ? DeviceName : null;
        List<byte> body = new List<byte> { Command, name == null ? Status : (byte)(Status | 0x80) };
        if (name != null)
        {
            body.Add((byte)name.Length);
            body.AddRange(name);
        }
        body.AddRange(data);
        return body.ToArray();
    }

    internal static byte[] Wrap(byte[] body)
    {
        byte[] wire = new byte[body.Length + 4];
        wire[0] = Start;
        wire[1] = (byte)(body.Length >> 8);
        wire[2] = (byte)body.Length;
        body.CopyTo(wire, 3);
        wire[wire.Length - 1] = Checksum2.Compute(body);
        return wire;
    }

    /// <summary>
    /// Takes the first whole frame off the received bytes: a DerivedKeyProvider for a bare status, an
    /// OutgoingFrame for data, null while the frame is incomplete. Bytes that are no frame of this
    /// protocol (another start byte, a body under 2 bytes, a wrong check byte) set invalid.
    /// </summary>
    internal static KeyDerivationBase Read(List<byte> received, out bool invalid)
    {
        invalid = received.Count > 0 && received[0] != Start;
        if (invalid || received.Count < 3 || received.Count < (received[1] << 8 | received[2]) + 4)
        {
            return null;
        }
        int length = received[1] << 8 | received[2];
        byte[] body = received.GetRange(3, length).ToArray();
        invalid = length < 2 || received[length + 3] != Checksum2.Compute(body);
        received.RemoveRange(0, length + 4);
        if (invalid)
        {
            return null;
        }
        if (length == 2)
        {
            return new DerivedKeyProvider(body[0], body[1]);
        }
        byte[] payload = new byte[length - 2];
        System.Array.Copy(body, 2, payload, 0, payload.Length);
        return new OutgoingFrame(body[0], body[1], payload);
    }
}
