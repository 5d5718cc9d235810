/// <summary>
/// Gathers the reader's data replies for PaymentTerminal (ReplyBuffer: hhj adds a frame, hhk drops
/// a partial reply before a new request, dla is the reply's command) and turns each whole reply into
/// the event for its command. The reply layouts below are this project's:
/// - 8 device info: TLV, one entry per field;
/// - 122 check card: [mode] while the reader waits for a card (1 insert, 2 swipe, else either),
///   [0][result] for a card that gives no data, else a swipe in one of FrameParser's formats;
/// - 6 select application: the labels, each [length][ASCII];
/// - 18 online process request, with its TLV; 36 final confirm request, with the application's TLV
///   (a data reply always carries a payload: a bare [command][status] is a status);
/// - 134 transaction result: [result (TrackRecord)][TLV];
/// - 38 ICC power on: [1 on, 0 failed][ATR length][ATR][KSN].
/// </summary>
internal sealed class FrameSender2 : ReplyBuffer
{
    private readonly PaymentTerminal terminal;

    internal FrameSender2(PaymentTerminal terminal)
    {
        this.terminal = terminal;
    }

    internal byte dla()
    {
        return Command;
    }

    internal void hhk()
    {
        Clear();
    }

    internal void hhj(OutgoingFrame frame)
    {
        Add(frame.eex, frame.eey, frame.GetData());
    }

    protected override void Dispatch(byte code, byte[] data)
    {
        string hex = TlvCodec2.BytesToHex(data);
        if (code == 8)
        {
            terminal.SendMapRequest(PaymentTerminal.DecodeTagMap(hex));
        }
        else if (code == 122 && data.Length == 1)
        {
            terminal.StartCardModeRequest(data[0] == 1 ? wisepad_pcwd_ver1.CheckCardMode.INSERT : data[0] == 2 ? wisepad_pcwd_ver1.CheckCardMode.SWIPE : wisepad_pcwd_ver1.CheckCardMode.SWIPE_OR_INSERT);
        }
        else if (code == 122 && data.Length == 2 && data[0] == 0)
        {
            terminal.StartFqRequest((CardReadInfo)data[1]);
        }
        else if (code == 122 && data.Length > 0)
        {
            terminal.StartFqMapRequest(CardReadInfo.MSR, new FrameParser(data, terminal).ToDictionary());
        }
        else if (code == 6)
        {
            terminal.StartPacketListRequest(Labels(data));
        }
        else if (code == 18)
        {
            terminal.StartHyText(hex);
        }
        else if (code == 36)
        {
            terminal.StartStatusCycle();
        }
        else if (code == 134 && data.Length > 0)
        {
            terminal.StartOlRequest((TrackRecord)data[0], PaymentTerminal.DecodeTagMap(hex.Substring(2)));
        }
        else if (code == 38 && data.Length > 1 && data[1] + 2 <= data.Length)
        {
            terminal.StartPaymentRequest(data[0] == 1, hex.Substring((data[1] + 2) * 2), hex.Substring(4, data[1] * 2), data[1]);
        }
    }
}
