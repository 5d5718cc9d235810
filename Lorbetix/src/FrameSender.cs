using System.Collections.Generic;

/// <summary>
/// DeviceSession2's audio link: it writes each message to the audio jack in the wire frame and cuts
/// the reader's bytes into frames, a bare status to ProcessIncomingPacket and data to QueueFrame.
/// GetLastCommand() is the command that awaits its answer; a status for it (OnStatusReply) or the
/// start of its data reply (Reset) ends the wait.
/// </summary>
internal sealed class FrameSender
{
    private readonly DeviceSession2 owner;

    private readonly List<byte> received = new List<byte>();

    private byte lastCommand;

    private volatile bool running;

    internal FrameSender(DeviceSession2 owner)
    {
        this.owner = owner;
    }

    internal bool Send(OutboundMessage message)
    {
        if (!running)
        {
            return false;
        }
        if (message is Frame)
        {
            lastCommand = message.GetCommand();
        }
        return AudioJack.Write(message.ToWireBytes());
    }

    internal void OnStatusReply(InboundEvent reply)
    {
        lastCommand = 0;
    }

    /// <summary>
    /// Status 240/242 for a command: the reader is ready for more, so a chunked transfer (command 66)
    /// goes on with its next chunk.
    /// </summary>
    internal void OnReadyStatus(byte command)
    {
        if (command == 66 && lastCommand == 66)
        {
            owner.SendNextDataChunk();
        }
    }

    /// <summary>Writes to the jack are synchronous, so nothing is left to flush.</summary>
    internal void Flush()
    {
    }

    internal void Reset()
    {
        lock (received)
        {
            received.Clear();
        }
        lastCommand = 0;
    }

    internal void Start()
    {
        running = true;
        AudioJack.Open(Receive);
    }

    internal void Stop()
    {
        running = false;
        AudioJack.Close();
        Reset();
    }

    internal bool IsRunning()
    {
        return running;
    }

    internal byte GetLastCommand()
    {
        return lastCommand;
    }

    private void Receive(byte[] bytes)
    {
        lock (received)
        {
            received.AddRange(bytes);
            bool invalid = false;
            KeyDerivationBase frame;
            while (!invalid && (frame = OutgoingFrame.Read(received, out invalid)) != null)
            {
                if (frame is DerivedKeyProvider)
                {
                    owner.ProcessIncomingPacket(new InboundEvent(frame.Command, frame.Status));
                }
                else
                {
                    owner.QueueFrame(new Frame(frame.Command, frame.Status, ((OutgoingFrame)frame).GetData()));
                }
            }
            if (invalid)
            {
                received.Clear();
            }
        }
    }
}
