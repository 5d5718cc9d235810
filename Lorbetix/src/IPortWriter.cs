/// <summary>
/// The base of the channels an AudioSink writes to. Each channel overrides one trio of its virtual
/// methods (open or stop, write, close): AudioPlayer Shutdown, PlayBuffer and Drain, the Bluetooth
/// channel Reset, WriteBytesAsync and GetState, EmptyResponseHandler OnReceive() and
/// OnReceive(byte[]) and Release. Write and Close reach whichever trio the channel has.
/// </summary>
internal abstract class IPortWriter
{
    internal virtual void Shutdown()
    {
    }

    internal virtual void PlayBuffer(byte[] buffer)
    {
    }

    internal virtual int Drain()
    {
        return 0;
    }

    internal virtual void Reset()
    {
    }

    internal virtual void WriteBytesAsync(byte[] buffer)
    {
    }

    internal virtual int GetState()
    {
        return 0;
    }

    internal virtual void OnReceive()
    {
    }

    internal virtual void OnReceive(byte[] data)
    {
    }

    internal virtual int Release()
    {
        return 0;
    }

    internal void Write(byte[] data)
    {
        PlayBuffer(data);
        WriteBytesAsync(data);
        OnReceive(data);
    }

    internal void Close()
    {
        Drain();
        Shutdown();
        Reset();
        Release();
    }
}
