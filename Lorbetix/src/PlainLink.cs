using System.Collections.Generic;

/// <summary>
/// What PaymentTerminal's two links share: they write each packet as an OutgoingFrame wire frame,
/// cut the reader's bytes into frames and hand a bare status to HandleFrame and data to Transmit.
/// A link starts by sending command 255 with status 242, which a reader of this protocol answers
/// with status 240 (HandleFrame drops 255). The first frame that comes back marks the link up; bytes
/// that are no frame of this protocol before that (a reader that speaks only the TLV protocol)
/// report INVALID_PROTOCOL, and the link leaves the reader's later bytes to whoever takes the
/// connection over.
/// </summary>
internal abstract class PlainLink
{
    protected readonly PaymentTerminal terminal;

    private readonly List<byte> received = new List<byte>();

    private byte lastCommand;

    private bool confirmed;

    protected bool refused;

    protected PlainLink(PaymentTerminal terminal)
    {
        this.terminal = terminal;
    }

    protected abstract bool Write(byte[] bytes);

    /// <summary>Raises the link's "connected" event once the reader has answered.</summary>
    protected abstract void Connected();

    internal byte LastCommand
    {
        get { return lastCommand; }
    }

    internal bool Send(KeyDerivationBase packet)
    {
        lastCommand = packet.Command;
        return Write(OutgoingFrame.Wrap(packet.DeriveKey()));
    }

    /// <summary>The reader has answered the last command (a status, or the start of a data reply).</summary>
    internal void Answered()
    {
        lastCommand = 0;
    }

    /// <summary>
    /// Status 240/242: the reader is ready for more. A paged transfer (command 66, or 94 while chunks
    /// remain) goes on with its next part.
    /// </summary>
    internal void Ready()
    {
        if (lastCommand == 66)
        {
            terminal.SendNextDataPage();
        }
        else if (lastCommand == 94 && terminal.ChunkIndex < terminal.ChunkCount)
        {
            terminal.SendNextChunk();
        }
    }

    protected void Begin()
    {
        lock (received)
        {
            received.Clear();
            confirmed = false;
            refused = false;
        }
        terminal.SendCommandWithFlag(255);
    }

    internal void Reset()
    {
        lock (received)
        {
            received.Clear();
            lastCommand = 0;
        }
    }

    protected void Receive(byte[] bytes)
    {
        lock (received)
        {
            if (refused)
            {
                return;
            }
            received.AddRange(bytes);
            while (true)
            {
                bool invalid;
                KeyDerivationBase frame = OutgoingFrame.Read(received, out invalid);
                if (invalid)
                {
                    received.Clear();
                    if (!confirmed)
                    {
                        refused = true;
                        terminal.StartErrorRequest(DeviceError.INVALID_PROTOCOL, string.Empty);
                    }
                    return;
                }
                if (frame == null)
                {
                    return;
                }
                if (!confirmed)
                {
                    confirmed = true;
                    Connected();
                }
                if (frame is DerivedKeyProvider)
                {
                    terminal.HandleFrame((DerivedKeyProvider)frame);
                }
                else
                {
                    terminal.Transmit((OutgoingFrame)frame);
                }
            }
        }
    }
}
