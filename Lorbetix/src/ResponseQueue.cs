using System.Collections.Generic;

/// <summary>
/// Gathers the reader's data replies for DeviceSession2 (ReplyBuffer: AddFrame adds a frame, Reset
/// drops a partial reply before a new request, GetCommand is the reply's command) and turns each whole
/// reply into the session's event for its command, in the layouts FrameSender2 lists for the same
/// commands (4 asks for the amount); 42 (the rest of the device information) is a TLV too, and 104 ends a bulk upload with
/// [1] when the reader took it. A swipe is decoded by PacketDecoder; a transaction result gives its
/// TLV as the batch data, then the result; the CAPK list (96) gives each key's location, and the EMV
/// report list (106) each report's entry by its number, both from 1.
/// </summary>
internal sealed class ResponseQueue : ReplyBuffer
{
    private readonly DeviceSession2 owner;

    internal ResponseQueue(DeviceSession2 owner)
    {
        this.owner = owner;
    }

    internal byte GetCommand()
    {
        return Command;
    }

    internal void Reset()
    {
        Clear();
    }

    internal void AddFrame(Frame frame)
    {
        Add(frame.GetCommand(), frame.GetStatus(), frame.GetData());
    }

    protected override void Dispatch(byte code, byte[] data)
    {
        string hex = TlvCodec2.BytesToHex(data);
        if (code == 4)
        {
            owner.BeginSetup();
        }
        else if (code == 8)
        {
            owner.StartDictionaryAsync(DeviceSession2.ParseKeyValues(hex));
        }
        else if (code == 42)
        {
            owner.StartLookupAsync(DeviceSession2.ParseKeyValues(hex));
        }
        else if (code == 122 && data.Length == 2 && data[0] == 0)
        {
            owner.StartReadAsync((ReadRequest)data[1]);
        }
        else if (code == 122 && data.Length > 0)
        {
            owner.StartReadWithOptionsAsync(ReadRequest.MSR, new PacketDecoder(data, owner).ToDictionary());
        }
        else if (code == 6)
        {
            owner.StartNameListAsync(Labels(data));
        }
        else if (code == 18)
        {
            owner.StartPropertyAsync(hex);
        }
        else if (code == 36)
        {
            owner.StartSaveAsync();
        }
        else if (code == 134 && data.Length > 0)
        {
            owner.StartTextAsync(hex.Substring(2));
            owner.StartRecordAsync((SessionRequest)data[0]);
        }
        else if (code == 104 && data.Length > 0)
        {
            owner.StartSetFlagAsync(data[0] == 1);
        }
        else if (code == 38 && data.Length > 1 && data[1] + 2 <= data.Length)
        {
            owner.StartWriteConfigAsync(data[0] == 1, hex.Substring((data[1] + 2) * 2), hex.Substring(4, data[1] * 2), data[1]);
        }
        else if (code == 40 && data.Length == 1)
        {
            owner.StartEnableFlagAsync(data[0] == 1);
        }
        else if (code == 120)
        {
            owner.StartTimedAsync(true, hex, data.Length);
        }
        else if (code == 96)
        {
            List<CardData> keys = new List<CardData>();
            for (int i = 0; i + 6 <= data.Length; i += 6)
            {
                keys.Add(new CardData { DataField01 = (i / 6 + 1).ToString("X2"), DataField02 = hex.Substring(i * 2, 10), DataField03 = hex.Substring(i * 2 + 10, 2) });
            }
            owner.StartKeySetListAsync(keys);
        }
        else if (code == 100 && data.Length >= 6)
        {
            owner.StartKeySetAsync(new CardData { DataField02 = hex.Substring(0, 10), DataField03 = hex.Substring(10, 2) });
        }
        else if (code == 102 && data.Length == 1)
        {
            owner.StartSignAsync(data[0] == 0 ? string.Empty : data[0].ToString("X2"));
        }
        else if (code == 72 && data.Length > 0)
        {
            owner.StartStatusWithDataAsync(data[0] == 1 ? ResultCode.Success : ResultCode.TagNotFound, hex.Substring(2));
        }
        else if (code == 44 && data.Length > 0)
        {
            owner.StartVerifiedOrPlainAsync(data[0] == 1, hex.Substring(2));
        }
        else if (code == 106)
        {
            Dictionary<int, string> reports = new Dictionary<int, string>();
            foreach (KeyValuePair<string, string> entry in DeviceSession2.ParseKeyValues(hex))
            {
                if (entry.Key == entry.Key.ToUpper())
                {
                    reports[reports.Count + 1] = entry.Value;
                }
            }
            owner.StartPageMapAsync(reports);
        }
        else if (code == 108)
        {
            owner.StartVerifyAsync(hex);
        }
        else if ((code == 64 || code == 66) && data.Length > 0)
        {
            owner.StartCheckedAsync(data[0] == 1, DeviceSession2.ParseKeyValues(hex.Substring(2)));
        }
    }
}
