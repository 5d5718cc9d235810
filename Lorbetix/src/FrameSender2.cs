using System.Collections.Generic;

/// <summary>
/// Gathers the reader's data replies for PaymentTerminal (ReplyBuffer: AddFrame adds a frame, Reset
/// drops a partial reply before a new request, GetCommand is the reply's command) and turns each whole reply into
/// the event for its command. The reply layouts below are this project's:
/// - 4 the reader asks for the amount: [1];
/// - 8 device info: TLV, one entry per field;
/// - 122 check card: [mode] while the reader waits for a card (1 insert, 2 swipe, else either),
///   [0][result] for a card that gives no data, else a swipe in one of FrameParser's formats;
/// - 6 select application: the labels, each [length][ASCII];
/// - 18 online process request, with its TLV; 36 final confirm request, with the application's TLV
///   (a data reply always carries a payload: a bare [command][status] is a status);
/// - 134 transaction result: [result (TrackRecord)][TLV];
/// - 38 ICC power on: [1 on, 0 failed][ATR length][ATR][KSN]; 40 ICC power off: [1 off, 0 failed];
/// - 110 CAPK list (96 for the emvswipe engine): [RID, 5 bytes][index] per key; 100 CAPK detail:
///   [RID][index] and the key's TLV as it was updated (none for the keys the reader ships with);
///   102 CAPK location: [location, from 1; 0 none]; 104 the CAPK update or bulk upload: [1 taken];
/// - 112 PIN entry (and the 10 that cancels or bypasses it): [result (ChipInfo)][TLV];
/// - 114 phone number (and the 116 that cancels it): [result (PinRecord)][ASCII];
/// - 44 EMV card data, of the last transaction: [1][TLV], [0] none; 106 EMV report list: TLV, one
///   entry per report; 108 EMV report: its TLV;
/// - 64 encrypt PIN: [1][TLV]; 66 encrypt data: [1][TLV], [0] failed; 162 inject session key:
///   [1][TLV], [0] failed; 80 init session: [1] initialized, [0] refused;
/// - 72 read terminal setting: [1][the tag's value], [0] none stored;
/// - 120 APDU response, and 144 the answer to a raw command, as the bytes.
/// </summary>
internal sealed class FrameSender2 : ReplyBuffer
{
    private readonly PaymentTerminal terminal;

    internal FrameSender2(PaymentTerminal terminal)
    {
        this.terminal = terminal;
    }

    internal byte GetCommand()
    {
        return Command;
    }

    internal void Reset()
    {
        Clear();
    }

    internal void AddFrame(OutgoingFrame frame)
    {
        Add(frame.Command, frame.Status, frame.GetData());
    }

    protected override void Dispatch(byte code, byte[] data)
    {
        string hex = TlvCodec2.BytesToHex(data);
        if (code == 4)
        {
            terminal.StartTransaction();
        }
        else if (code == 8)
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
        else if (code == 40 && data.Length == 1)
        {
            terminal.StartWriteFlagRequest(data[0] == 1);
        }
        else if (code == 110)
        {
            List<CapkRecord> keys = new List<CapkRecord>();
            for (int i = 0; i + 6 <= data.Length; i += 6)
            {
                keys.Add(new CapkRecord { Rid = hex.Substring(i * 2, 10), Index = hex.Substring(i * 2 + 10, 2) });
            }
            terminal.StartPacketListRequest(keys);
        }
        else if (code == 112 && data.Length > 0)
        {
            terminal.StartMapMessage((ChipInfo)data[0], PaymentTerminal.DecodeTagMap(hex.Substring(2)));
        }
        else if (code == 120)
        {
            terminal.StartBoolMapRequest(true, new Dictionary<string, object> { { StringTable.fns(-1170987424), hex }, { StringTable.fns(-1170987395), data.Length } });
        }
        else if (code == 144)
        {
            terminal.StartBoolTextTask(true, hex);
        }
        else if (code == 100 && data.Length >= 6)
        {
            terminal.StartPacketRequest(new CapkRecord { Rid = hex.Substring(0, 10), Index = hex.Substring(10, 2) });
        }
        else if (code == 102 && data.Length == 1)
        {
            terminal.StartIdText(data[0] == 0 ? string.Empty : data[0].ToString("X2"));
        }
        else if (code == 104 && data.Length == 1)
        {
            terminal.StartFlagRequest(data[0] == 1);
        }
        else if (code == 114 && data.Length > 0)
        {
            terminal.StartRoTextRequest((PinRecord)data[0], System.Text.Encoding.ASCII.GetString(data, 1, data.Length - 1));
        }
        else if (code == 44 && data.Length > 0)
        {
            terminal.StartBoolTextRequest(data[0] == 1, hex.Substring(2));
        }
        else if (code == 106)
        {
            terminal.SendConfigRecord(PaymentTerminal.DecodeTagMap(hex));
        }
        else if (code == 108)
        {
            terminal.StartHcText(hex);
        }
        else if ((code == 66 || code == 64) && data.Length > 0)
        {
            terminal.StartBoolMapRequest(data[0] == 1, PaymentTerminal.DecodeTagMap(hex.Substring(2)));
        }
        else if (code == 162 && data.Length > 0)
        {
            terminal.StartBoolMapNotify(data[0] == 1, PaymentTerminal.DecodeTagMap(hex.Substring(2)));
        }
        else if (code == 80 && data.Length == 1 && data[0] == 1)
        {
            terminal.StartResetCycle();
        }
        else if (code == 80 && data.Length == 1)
        {
            terminal.StartOgTextRequest(AuthRecord.INVALID_VENDOR_TOKEN, string.Empty);
        }
        else if (code == 72 && data.Length > 0)
        {
            terminal.StartGkTextRequest(data[0] == 1 ? TransactionRequest.SUCCESS : TransactionRequest.TAG_NOT_FOUND, hex.Substring(2));
        }
    }
}
