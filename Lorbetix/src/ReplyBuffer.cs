using System.Collections.Generic;
using System.Text;

/// <summary>
/// Gathers a data reply from the reader, which may span frames of one command (each frame's status
/// counts the frames still to come), and hands the whole reply to Dispatch. Clear drops a partial
/// reply before a new request goes out; Command is the command of the reply being gathered or last
/// handed on. FrameSender2 (wisepad) and ResponseQueue (emvswipe) build on it.
/// </summary>
internal abstract class ReplyBuffer
{
    private readonly List<byte> reply = new List<byte>();

    private byte command;

    protected byte Command
    {
        get { return command; }
    }

    protected void Clear()
    {
        lock (reply)
        {
            reply.Clear();
            command = 0;
        }
    }

    protected void Add(byte code, int status, byte[] data)
    {
        byte[] whole;
        lock (reply)
        {
            if (code != command)
            {
                reply.Clear();
            }
            command = code;
            reply.AddRange(data);
            if (status != 0)
            {
                return;
            }
            whole = reply.ToArray();
            reply.Clear();
        }
        Dispatch(code, whole);
    }

    protected abstract void Dispatch(byte code, byte[] data);

    /// <summary>The labels of a select-application request, each [length][ASCII].</summary>
    protected static List<string> Labels(byte[] data)
    {
        List<string> labels = new List<string>();
        for (int i = 0; i < data.Length && i + data[i] < data.Length; i += data[i] + 1)
        {
            labels.Add(Encoding.ASCII.GetString(data, i + 1, data[i]));
        }
        return labels;
    }
}
