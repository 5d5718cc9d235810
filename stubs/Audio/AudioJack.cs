// Stand-in for the audio jack and the reader plugged into it (built into Lorbetix): no sound device
// and no modulation. The bytes written to the jack go to a simulated reader
// (SimulatedReaders.LegacyReader, stubs/Reader), which answers only while the jack powers it
// (PowerController); its answers come back to whoever opened the jack. As on a wire, the reader gets
// the bytes after Write returns, in the order they were written, a millisecond a byte later.
using System;
using System.Threading;
using System.Threading.Tasks;
using SimulatedReaders;

internal static class AudioJack
{
    private static readonly object gate = new object();
    private static LegacyReader reader;
    private static Action<byte[]> listener;
    private static volatile bool powered;
    private static Task line = Task.FromResult(0);

    internal static void Open(Action<byte[]> received)
    {
        lock (gate)
        {
            listener = received;
            if (reader == null)
            {
                reader = new LegacyReader(bytes =>
                {
                    Action<byte[]> to = listener;
                    if (powered && to != null)
                    {
                        to(bytes);
                    }
                });
            }
        }
    }

    internal static void Close()
    {
        listener = null;
    }

    internal static void Power(bool on)
    {
        powered = on;
    }

    internal static bool Write(byte[] bytes)
    {
        LegacyReader to = reader;
        if (to == null || listener == null)
        {
            return false;
        }
        if (powered)
        {
            lock (gate)
            {
                line = line.ContinueWith(sent => { Thread.Sleep(bytes.Length); to.Receive(bytes); });
            }
        }
        return true;
    }
}
