// Stand-in for the card reader itself: a simulated reader kept in memory, fed whole host messages
// by a transport stand-in (stubs/UsbHid) and answering through a callback, sometimes later from a
// timer (card events). Every reply is computed from the request and the reader's state.
// Frames, both ways: [cmd][status][channel][len hi][len lo][BER-TLV, len bytes][lrc], lrc = XOR of
// all bytes before it. Requests come on channel 0x49 (0x4B: the same request sent again); replies
// go out with status 0 on channel 0x4B. Settings (environment variables):
//   LORBETIX_CARD_DELAY_MS  how long after CheckCard the card is presented, in ms (default 300).
//   LORBETIX_CARD_PAN       the card number (default 4761739001010119).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace SimulatedReaders
{
    public sealed class TlvReader
    {
        internal const byte Data = 0x4B, Resend = 0x4C, Busy = 0x4D;   // channels (requests: Primary 0x49)

        private static readonly byte CheckCard = Cmd(12010), Cancel = Cmd(12007), SlotCheckCard = Cmd(12088), SlotCheckCardAuth = Cmd(12089),
            CancelSlots = Cmd(12099), CancelSlotsAuth = Cmd(12100), PrintChunk = Cmd(12090), StartEmv = Cmd(12092),
            IndexCommand = Cmd(12065), OnlineResult = Cmd(12098), ToggleOn = Cmd(12081), ToggleOff = Cmd(12080);

        private static readonly string T85 = Tag(85), Tdom = Tag(1003), T88 = Tag(88), T89 = Tag(89),
            T90 = Tag(90), T169 = Tag(169), T170 = Tag(170), T110 = Tag(110), T119 = Tag(119), T37 = Tag(37), T387 = Tag(387), T388 = Tag(388);

        // The device, account, display and LED commands, and the channel of a refused request.
        private static readonly byte StatusQuery = Cmd(12001), PowerOff = Cmd(12048), Standby = Cmd(12115), ResetCommand = Cmd(12074),
            AccountChoice = Cmd(12042), AccountCancel = Cmd(12114), AccountOption = Cmd(12052), AccountOff = Cmd(12037),
            DisplayText = Cmd(12015), Leds = Cmd(12106), DeviceStatus = Cmd(12043), Refused = Cmd(13006), Error01 = Cmd(12017);

        private static readonly string T109 = Tag(109), T150 = Tag(150), T156 = Tag(156), T305 = Tag(305), T317 = Tag(317),
            T423 = Tag(423), T439 = Tag(439), T441 = Tag(441);

        // PIN entry and its cancel and bypass, PIN and data encryption, the session key (one key or
        // three), ICC power on, power off and APDU, NFC detection start and stop.
        private static readonly byte PinEntry = Cmd(12050), PinCancel = Cmd(12012), PinBypass = Cmd(12095), EncryptPin = Cmd(12097),
            EncryptData = Cmd(12091), SessionKey = Cmd(12070), SessionKeys = Cmd(12071), IccOn = Cmd(12107), IccOff = Cmd(12110),
            Apdu = Cmd(12111), NfcStart = Cmd(12060), NfcStop = Cmd(12058);

        private static readonly string T76 = Tag(76), T103 = Tag(103), T112 = Tag(112), T217 = Tag(217), T235 = Tag(235), T271 = Tag(271),
            TPinBlock = "99", TEncrypted = "C0";

        // The last transaction's card (its data or number), the NFC data exchange and its data.
        private static readonly byte CardRead = Cmd(12079), NfcExchange = Cmd(12082);
        private static readonly string TNfcData = Tag(247);

        // The reader's own data key (3DES, two keys) and the PIN its cardholder types.
        private static readonly byte[] DataKey = Hex("0123456789ABCDEFFEDCBA9876543210");
        private const string KeypadPin = "1234";

        // The settings reads, a CAPK added, the CAPK list and a CAPK's detail.
        private static readonly byte SetupTags = Cmd(12045), AddCapk = Cmd(12040), CapkList = Cmd(12101), CapkDetail = Cmd(12102);
        private static readonly string T228 = Tag(228), T229 = Tag(229), T275 = Tag(275), TagList = Tag(1001), T185 = Tag(185), T190 = Tag(190), T25 = Tag(25);

        // The answer to the cardholder's amount, and the amount of an amount block (set before StartEmv).
        private static readonly byte AmountConfirm = Cmd(12013);
        private static readonly string T17 = Tag(17), T428 = Tag(428);

        // The CAPK location lookup; a CAPK's exponent (the lookup's RID), modulus and checksum.
        private static readonly byte FindCapk = Cmd(12103);
        private static readonly string T186 = Tag(186), T189 = Tag(189), T191 = Tag(191);

        // The final confirmation with the host's TLV (T431), declined or confirmed.
        private static readonly byte ConfirmDeclined = Cmd(12062), ConfirmConfirmed = Cmd(12063);
        private static readonly string T431 = Tag(431);

        private static readonly byte[] Empty = new byte[0];

        private enum Stage { None, SelectApp, Online, Confirm }

        private readonly Action<byte[]> send;
        private readonly object gate = new object();
        private Timer cardTimer;            // the pending card event of a CheckCard, if any
        private Stage stage;                // where the EMV dialogue stands
        private byte[] amount;
        private string[] labels;
        private string label;
        private bool hostApproved;
        private bool iccPowered, nfcDetecting;
        private byte[] lastTransaction;     // the last transaction's amount, application and card
        private byte[] lastRequest, lastReply;
        private byte[] accountOptions;      // the account selection enabled, if any
        private byte[] display;             // the display strings last shown
        private readonly Dictionary<string, byte[]> settings = new Dictionary<string, byte[]>();   // terminal settings by tag
        private readonly Dictionary<string, List<KeyValuePair<string, byte[]>>> aids = new Dictionary<string, List<KeyValuePair<string, byte[]>>>();   // AIDs by index
        private readonly List<List<KeyValuePair<string, byte[]>>> capks = new List<List<KeyValuePair<string, byte[]>>>();   // CAPKs by location

        public TlvReader(Action<byte[]> send)
        {
            this.send = send;
            capks.Add(ShippedCapk(1));
            capks.Add(ShippedCapk(2));
        }

        /// <summary>Takes one whole host message; the replies go out through send.</summary>
        public void Receive(byte[] message)
        {
            if (message == null || message.Length <= 5)
                return;
            int len = message[3] << 8 | message[4];
            if (message.Length < len + 6)
                return;
            lock (gate)
            {
                if (Lrc(message, len + 5) != message[len + 5])
                {
                    send(Frame(message[0], Resend, Empty));
                    return;
                }
                byte channel = message[2];
                byte[] request = new byte[len + 1];
                request[0] = message[0];
                Array.Copy(message, 5, request, 1, len);
                // The host asking for the last reply again, or sending the last request again.
                if (channel == Resend || channel == Data && lastReply != null && Same(request, lastRequest))
                {
                    if (lastReply != null)
                        send(lastReply);
                    return;
                }
                lastRequest = request;
                byte[] tlv = new byte[len];
                Array.Copy(request, 1, tlv, 0, len);
                Handle(message[0], tlv);
            }
        }

        private void Handle(byte cmd, byte[] tlv)
        {
            List<KeyValuePair<string, byte[]>> fields = ParseTlv(tlv) ?? new List<KeyValuePair<string, byte[]>>();
            if (cmd == CheckCard || cmd == SlotCheckCard || cmd == SlotCheckCardAuth)
            {
                byte[] m = Find(fields, T88);
                byte mode = m != null && m.Length > 0 ? m[0] : (byte)3;   // no mode: swipe or insert
                StopCard();
                Send(Frame(cmd, Data, Field(T88, new[] { mode })));
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    lock (gate)
                    {
                        if (cardTimer != timer)
                            return;
                        StopCard();
                        Send(Frame(cmd, Data, CardResult(mode)));
                    }
                });
                cardTimer = timer;
                timer.Change(EnvInt("LORBETIX_CARD_DELAY_MS", 300), Timeout.Infinite);
            }
            else if (cmd == Cancel && stage == Stage.SelectApp)
            {
                // The application choice canceled: the transaction ends CANCELED (17).
                stage = Stage.None;
                Send(Frame(StartEmv, Data, Concat(Field(T89, new byte[] { 17 }), Field(T37, amount))));
            }
            else if (cmd == ConfirmConfirmed && stage == Stage.Confirm || cmd == ConfirmDeclined && stage != Stage.None)
            {
                // As ToggleOn and ToggleOff, the host's TLV added to the result; a TLV that does
                // not parse is refused and the dialogue still waits.
                byte[] data = Find(fields, T431) ?? Empty;
                if (ParseTlv(data) == null)
                {
                    Send(Frame(cmd, Refused, Field(T150, new[] { Error01 })));
                    return;
                }
                bool even = amount.Length > 0 && (amount[amount.Length - 1] & 1) == 0;
                byte result = cmd == ConfirmDeclined ? (byte)17 : hostApproved && even ? (byte)0 : (byte)2;
                stage = Stage.None;
                lastTransaction = Concat(Field(T37, amount), Field(T388, Ascii(label ?? string.Empty)), Field(T90, Ascii(Pan())));
                Send(Frame(StartEmv, Data, Concat(Field(T89, new[] { result }), Field(T37, amount), Field(T90, Ascii(Pan())), data)));
            }
            else if (cmd == ConfirmConfirmed || cmd == ConfirmDeclined)
            {
                Send(Frame(cmd, Busy, Empty));   // out of dialogue order
            }
            else if (cmd == Cancel || cmd == CancelSlots || cmd == CancelSlotsAuth)
            {
                // Result 0: a card was awaited and no longer is; 1: there was nothing to cancel.
                byte canceled = cardTimer != null ? (byte)0 : (byte)1;
                StopCard();
                Send(Frame(cmd, Data, Field(T89, new[] { canceled })));
            }
            else if (cmd == PrintChunk)
            {
                // Print data in chunks: the last (its index equal to the last index) is printed,
                // result 0; an earlier one is only acknowledged.
                byte[] index = Find(fields, T169) ?? Empty, last = Find(fields, T170) ?? Empty;
                Send(Frame(cmd, Data, BitConverter.ToString(index) == BitConverter.ToString(last) ? Field(T89, new byte[] { 0 }) : Empty));
            }
            else if (cmd == StartEmv && stage == Stage.None)
            {
                amount = Find(fields, T37) ?? Find(fields, T17) ?? new byte[6];
                string pan = Pan();
                string last4 = pan.Substring(Math.Max(0, pan.Length - 4));
                labels = new[] { "CREDIT " + last4, "DEBIT " + last4 };
                stage = Stage.SelectApp;
                Send(Frame(IndexCommand, Data, Concat(Field(T388, Ascii(labels[0])), Field(T388, Ascii(labels[1])))));
            }
            else if (cmd == IndexCommand && stage == Stage.SelectApp)
            {
                int index = 0;
                foreach (byte b in Find(fields, T387) ?? Empty)
                    index = index << 8 | b;
                label = labels[Math.Max(0, Math.Min(index, labels.Length - 1))];
                stage = Stage.Online;
                Send(Frame(OnlineResult, Data, Concat(Field(T37, amount), Field(T388, Ascii(label)))));
            }
            else if (cmd == OnlineResult && stage == Stage.Online)
            {
                hostApproved = HasApproval(tlv, 0);
                stage = Stage.Confirm;
                Send(Frame(ToggleOn, Data, Empty));
            }
            else if (cmd == ToggleOn && stage == Stage.Confirm || cmd == ToggleOff && stage != Stage.None)
            {
                bool even = amount.Length > 0 && (amount[amount.Length - 1] & 1) == 0;
                byte result = cmd == ToggleOff ? (byte)17 : hostApproved && even ? (byte)0 : (byte)2;
                stage = Stage.None;
                lastTransaction = Concat(Field(T37, amount), Field(T388, Ascii(label)), Field(T90, Ascii(Pan())));
                Send(Frame(StartEmv, Data, Concat(Field(T89, new[] { result }), Field(T37, amount), Field(T90, Ascii(Pan())))));
            }
            else if (cmd == OnlineResult && stage == Stage.None)
            {
                // A settings write outside the EMV dialogue: its fields, those inside a T228/T229
                // wrapper in their place. An AID (it has a T275 index) is kept whole under its
                // index; another field is kept under its tag, but one outside the reader's DF tags
                // is refused (code 1). A request or wrapper that does not parse is refused as a
                // malformed TLV (code 0). The reply names each refused tag with its code.
                MemoryStream reply = new MemoryStream();
                List<KeyValuePair<string, byte[]>> outer = ParseTlv(tlv);
                if (outer == null)
                    Write(reply, Field(T228, new byte[] { 0 }));
                foreach (KeyValuePair<string, byte[]> wrapper in outer ?? fields)
                {
                    List<KeyValuePair<string, byte[]>> inner = wrapper.Key == T228 || wrapper.Key == T229 ? ParseTlv(wrapper.Value) : new List<KeyValuePair<string, byte[]>> { wrapper };
                    byte[] index = inner == null ? null : Find(inner, T275);
                    if (inner == null)
                        Write(reply, Field(wrapper.Key, new byte[] { 0 }));
                    else if (index != null)
                        aids[BitConverter.ToString(index)] = inner;
                    else
                        foreach (KeyValuePair<string, byte[]> f in inner)
                            if (f.Key.StartsWith("DF"))
                                settings[f.Key] = f.Value;
                            else
                                Write(reply, Field(f.Key, new byte[] { 1 }));
                }
                Send(Frame(cmd, Data, reply.ToArray()));
            }
            else if (cmd == SetupTags)
            {
                // A settings read: each tag of the TagList field the reader holds, with its value;
                // with a T275 index, from the AID kept under it (and the index, if there is one).
                byte[] index = Find(fields, T275), list = Find(fields, TagList) ?? Empty;
                List<KeyValuePair<string, byte[]>> aid = null;
                MemoryStream reply = new MemoryStream();
                if (index != null && aids.TryGetValue(BitConverter.ToString(index), out aid))
                    Write(reply, Field(T275, index));
                int p = 0;
                string tag;
                byte[] value;
                while ((tag = ReadTag(list, ref p)) != null)
                    if ((value = index != null ? (aid == null ? null : Find(aid, tag)) : settings.ContainsKey(tag) ? settings[tag] : null) != null)
                        Write(reply, Field(tag, value));
                Send(Frame(cmd, Data, reply.ToArray()));
            }
            else if (cmd == AddCapk)
            {
                // A CAPK is kept at the next location, or in place of the one with its RID and index:
                // result 0. One without a RID or an index is not kept: result 1.
                int at = capks.FindIndex(c => Same(Find(c, T190), Find(fields, T190)) && Same(Find(c, T25), Find(fields, T25)));
                bool whole = Find(fields, T190) != null && Find(fields, T25) != null;
                if (whole && at < 0)
                    capks.Add(fields);
                else if (whole)
                    capks[at] = fields;
                Send(Frame(cmd, Data, Field(T89, new[] { (byte)(whole ? 0 : 1) })));
            }
            else if (cmd == FindCapk)
            {
                // The location (from 0) of the CAPK with the RID (the lookup's T186) and index
                // asked for, as T185; none found gives no field.
                int at = capks.FindIndex(c => Same(Find(c, T190), Find(fields, T186)) && Same(Find(c, T25), Find(fields, T25)));
                Send(Frame(cmd, Data, at < 0 ? Empty : Field(T185, new[] { (byte)at })));
            }
            else if (cmd == CapkList)
            {
                // Each CAPK kept, its fields in one T228 field, by location.
                MemoryStream reply = new MemoryStream();
                foreach (List<KeyValuePair<string, byte[]>> capk in capks)
                    Write(reply, Field(T228, Fields(capk)));
                Send(Frame(cmd, Data, reply.ToArray()));
            }
            else if (cmd == CapkDetail)
            {
                // The CAPK at the T185 location (from 0); none there gives no fields.
                int at = 0;
                foreach (byte b in Find(fields, T185) ?? Empty)
                    at = at << 8 | b;
                Send(Frame(cmd, Data, at < capks.Count ? Fields(capks[at]) : Empty));
            }
            else if (cmd == StartEmv || cmd == IndexCommand || cmd == OnlineResult || cmd == ToggleOn || cmd == ToggleOff)
            {
                Send(Frame(cmd, Busy, Empty));   // out of dialogue order
            }
            else if (cmd == StatusQuery || cmd == PowerOff || cmd == Standby)
            {
                // Here, powered down or in standby: the last two end a pending card and dialogue.
                if (cmd != StatusQuery)
                {
                    StopCard();
                    stage = Stage.None;
                }
                Send(Frame(cmd, Data, Empty));
            }
            else if (cmd == ResetCommand)
            {
                StopCard();
                stage = Stage.None;
                accountOptions = null;
                display = null;
                Send(Frame(cmd, Data, Field(T89, new byte[] { 0 })));
            }
            else if (cmd == DeviceStatus)
            {
                // The status: a card pending and the EMV dialogue's stage.
                Send(Frame(cmd, Data, Concat(Field(T439, new[] { (byte)(cardTimer != null ? 1 : 0) }), Field(T441, new[] { (byte)stage }))));
            }
            else if (cmd == AccountChoice)
            {
                // One account type, 0 to 3: SUCCESS with it, INVALID_SELECTION for any other.
                List<KeyValuePair<string, byte[]>> choice = ParseTlv(tlv);
                byte[] account = choice != null && choice.Count == 1 ? Find(choice, T423) : null;
                if (account == null || account.Length != 1)
                    Send(Frame(cmd, Refused, Field(T150, new[] { Error01 })));
                else
                    Send(Frame(cmd, Data, account[0] <= 3 ? Concat(Field(T89, new byte[] { 0 }), Field(T423, account)) : Field(T89, new byte[] { 3 })));
            }
            else if (cmd == AccountCancel)
            {
                Send(Frame(cmd, Data, Field(T89, new byte[] { 1 })));   // CANCEL
            }
            else if (cmd == AccountOption)
            {
                // Enabled with the options given (none is allowed); a malformed request is refused.
                if (ParseTlv(tlv) == null)
                {
                    Send(Frame(cmd, Refused, Field(T150, new[] { Error01 })));
                    return;
                }
                accountOptions = Find(fields, T156) ?? Empty;
                Send(Frame(cmd, Data, Field(T89, new byte[] { 0 })));
            }
            else if (cmd == AccountOff)
            {
                // Disabling succeeds only while enabled.
                Send(Frame(cmd, Data, Field(T89, new[] { (byte)(accountOptions != null ? 0 : 1) })));
                accountOptions = null;
            }
            else if (cmd == DisplayText)
            {
                // The display strings as TLV: shown if they parse and are not empty.
                byte[] text = Find(fields, T109) ?? Empty;
                List<KeyValuePair<string, byte[]>> strings = ParseTlv(text);
                bool shown = strings != null && strings.Count > 0;
                if (shown)
                    display = text;
                Send(Frame(cmd, Data, Field(T89, new[] { (byte)(shown ? 0 : 1) })));
            }
            else if (cmd == Leds)
            {
                // The LED count, then one group per LED: set if the count matches the groups.
                int count = 0, groups = 0;
                foreach (byte b in Find(fields, T305) ?? Empty)
                    count = count << 8 | b;
                foreach (KeyValuePair<string, byte[]> f in fields)
                    if (f.Key == T317)
                        groups++;
                Send(Frame(cmd, Data, Field(T89, new[] { (byte)(count > 0 && count == groups ? 0 : 1) })));
            }
            else if (cmd == PinEntry || cmd == PinCancel && tlv.Length == 0 || cmd == PinBypass)
            {
                // The PIN entry ends with the PIN entry's code: entered (0, the keypad PIN's
                // ISO 9564 format-0 block with the card number), bypassed (1) or canceled (2).
                byte result = cmd == PinEntry ? (byte)0 : cmd == PinBypass ? (byte)1 : (byte)2;
                Send(Frame(PinEntry, Data, result == 0 ? Concat(Field(T89, new byte[] { 0 }), Field(TPinBlock, PinBlock(KeypadPin, Pan()))) : Field(T89, new[] { result })));
            }
            else if (cmd == EncryptPin || cmd == EncryptData)
            {
                // The PIN field XOR the account field, or the data, under the reader's key; a
                // missing field or data not in whole 8-byte blocks gets result 1.
                byte[] plain = cmd == EncryptData ? Find(fields, T103) : Find(fields, T112);
                if (plain != null && cmd == EncryptPin)
                    plain = Xor(plain, Find(fields, T76) ?? new byte[plain.Length]);
                Send(Frame(cmd, Data, plain == null || plain.Length == 0 || plain.Length % 8 != 0 ? Field(T89, new byte[] { 1 })
                    : Concat(Field(T89, new byte[] { 0 }), Field(TEncrypted, Encrypt(plain)))));
            }
            else if (cmd == SessionKey || cmd == SessionKeys)
            {
                // A double- or triple-length key is taken (0), any other is refused (1).
                byte[] key = Find(fields, cmd == SessionKey ? T217 : T271);
                Send(Frame(cmd, Data, Field(T89, new[] { key != null && (key.Length == 16 || key.Length == 24) ? (byte)0 : (byte)1 })));
            }
            else if (cmd == IccOn || cmd == IccOff || cmd == Apdu)
            {
                // Power on gives the ATR (its historical bytes: the card number's last 4 digits);
                // an APDU to a powered card comes back with status 9000; power off and an APDU
                // with no card powered or no command get result 1.
                string pan = Pan();
                byte[] apdu = Find(fields, T235);
                bool ok = cmd == IccOn || iccPowered && (cmd == IccOff || apdu != null && apdu.Length > 0);
                byte[] data = !ok || cmd == IccOff ? null : cmd == IccOn ? Concat(new byte[] { 0x3B, 0x64, 0, 0 }, Ascii(pan.Substring(pan.Length - 4)))
                    : Concat(apdu, new byte[] { 0x90, 0 });
                iccPowered = cmd == IccOn || cmd == Apdu && iccPowered;
                Send(Frame(cmd, Data, data == null ? Field(T89, new[] { ok ? (byte)0 : (byte)1 }) : Concat(Field(T89, new byte[] { 0 }), Field(T235, data))));
            }
            else if (cmd == NfcStart || cmd == NfcStop)
            {
                // Starting finds the card (1, its UID: the card number's first 4 bytes); stopping
                // ends a detection under way (3, card removed) or finds none to stop (4, timeout).
                byte status = cmd == NfcStart ? (byte)1 : nfcDetecting ? (byte)3 : (byte)4;
                nfcDetecting = cmd == NfcStart;
                Send(Frame(cmd, Data, status == 1 ? Concat(Field(T89, new[] { status }), Field(T235, Hex(Pan().Substring(0, 8)))) : Field(T89, new[] { status })));
            }
            else if (cmd == CardRead)
            {
                // The last transaction's fields (result 0), or result 1 before any transaction.
                Send(Frame(cmd, Data, lastTransaction == null ? Field(T89, new byte[] { 1 }) : Concat(Field(T89, new byte[] { 0 }), lastTransaction)));
            }
            else if (cmd == NfcExchange)
            {
                // The data sent to the detected card comes back with status 9000; with no card
                // detected or no data, result 1.
                byte[] data = Find(fields, TNfcData);
                bool ok = nfcDetecting && data != null && data.Length > 0;
                Send(Frame(cmd, Data, ok ? Concat(Field(T89, new byte[] { 0 }), Field(TNfcData, Concat(data, new byte[] { 0x90, 0 }))) : Field(T89, new byte[] { 1 })));
            }
            else if (cmd == AmountConfirm)
            {
                // One flag byte, 1 confirmed (result 0) or 0 not (result 1); any other is refused.
                byte[] flag = Find(fields, T428);
                if (flag == null || flag.Length != 1 || flag[0] > 1)
                    Send(Frame(cmd, Refused, Field(T150, new[] { Error01 })));
                else
                    Send(Frame(cmd, Data, Field(T89, new[] { (byte)(1 - flag[0]) })));
            }
            else
            {
                // Any other command: each tag listed in a T85 or Tdom field, with a value made from
                // the tag; no tag list makes a plain acknowledgement.
                MemoryStream reply = new MemoryStream();
                foreach (KeyValuePair<string, byte[]> f in fields)
                {
                    if (f.Key != T85 && f.Key != Tdom)
                        continue;
                    int p = 0;
                    string tag;
                    while ((tag = ReadTag(f.Value, ref p)) != null)
                    {
                        byte[] field = Field(tag, Ascii("V" + tag.Substring(Math.Max(0, tag.Length - 4))));
                        reply.Write(field, 0, field.Length);
                    }
                }
                Send(Frame(cmd, Data, reply.ToArray()));
            }
        }

        /// <summary>
        /// A CAPK the reader ships with: RID A0000000F0 + n, index n, exponent 3, a 64-byte modulus
        /// counting down from FF less n, and its checksum, SHA-1 over RID, index, modulus, exponent.
        /// </summary>
        private static List<KeyValuePair<string, byte[]>> ShippedCapk(int n)
        {
            byte[] rid = { 0xA0, 0, 0, 0, (byte)(0xF0 + n) }, index = { (byte)n }, exponent = { 3 }, modulus = new byte[64];
            for (int i = 0; i < modulus.Length; i++)
                modulus[i] = (byte)(0xFF - n - i);
            byte[] checksum;
            using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
                checksum = sha.ComputeHash(Concat(rid, index, modulus, exponent));
            return new List<KeyValuePair<string, byte[]>> { new KeyValuePair<string, byte[]>(T190, rid), new KeyValuePair<string, byte[]>(T25, index),
                new KeyValuePair<string, byte[]>(T186, exponent), new KeyValuePair<string, byte[]>(T189, modulus), new KeyValuePair<string, byte[]>(T191, checksum) };
        }

        private static void Write(MemoryStream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        private static byte[] Fields(List<KeyValuePair<string, byte[]>> fields)
        {
            MemoryStream all = new MemoryStream();
            foreach (KeyValuePair<string, byte[]> f in fields)
                Write(all, Field(f.Key, f.Value));
            return all.ToArray();
        }

        /// <summary>The card event: T89 result byte, then the card's fields.</summary>
        private static byte[] CardResult(byte mode)
        {
            if (mode == 8 || mode == 9)
                return Field(T89, new[] { mode });
            byte[] pan = Field(T90, Ascii(Pan()));
            if ((mode & 1) != 0)
                return Concat(Field(T89, new byte[] { 4 }), pan, Field(T110, Ascii("TEST/CARD")),
                    Field(T119, Ascii(DateTime.Now.AddYears(2).ToString("yyMM"))));
            if ((mode & 2) != 0)
                return Concat(Field(T89, new byte[] { 1 }), pan);
            if ((mode & 4) != 0)
                return Concat(Field(T89, new byte[] { 7 }), pan);
            return Field(T89, new byte[] { 0 });
        }

        /// <summary>ISO 9564 format 0: the PIN field XOR the card number's 12 digits before its check digit.</summary>
        private static byte[] PinBlock(string pin, string pan)
        {
            return Xor(Hex(("0" + pin.Length + pin).PadRight(16, 'F')), Hex("0000" + pan.Substring(pan.Length - 13, 12)));
        }

        private static byte[] Xor(byte[] a, byte[] b)
        {
            byte[] x = new byte[a.Length];
            for (int i = 0; i < a.Length; i++)
                x[i] = (byte)(a[i] ^ (i < b.Length ? b[i] : 0));
            return x;
        }

        private static byte[] Encrypt(byte[] plain)
        {
            using (System.Security.Cryptography.TripleDES des = System.Security.Cryptography.TripleDES.Create())
            {
                des.Mode = System.Security.Cryptography.CipherMode.ECB;
                des.Padding = System.Security.Cryptography.PaddingMode.None;
                return des.CreateEncryptor(DataKey, null).TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        private static byte[] Hex(string hex)
        {
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return b;
        }

        /// <summary>Whether an EMV tag 8A holding "00" sits anywhere in the TLV, nested or not.</summary>
        internal static bool HasApproval(byte[] tlv, int depth)
        {
            List<KeyValuePair<string, byte[]>> nodes = depth < 4 ? ParseTlv(tlv) : null;
            if (nodes == null)
                return false;
            foreach (KeyValuePair<string, byte[]> n in nodes)
            {
                if (n.Key == "8A" && n.Value.Length == 2 && n.Value[0] == 0x30 && n.Value[1] == 0x30)
                    return true;
                if (n.Value.Length > 0 && HasApproval(n.Value, depth + 1))
                    return true;
            }
            return false;
        }

        private void StopCard()
        {
            if (cardTimer != null)
                cardTimer.Dispose();
            cardTimer = null;
        }

        private void Send(byte[] frame)
        {
            lastReply = frame;
            send(frame);
        }

        internal static byte[] Frame(byte cmd, byte channel, byte[] tlv)
        {
            byte[] f = new byte[tlv.Length + 6];
            f[0] = cmd;
            f[2] = channel;
            f[3] = (byte)(tlv.Length >> 8);
            f[4] = (byte)tlv.Length;
            Array.Copy(tlv, 0, f, 5, tlv.Length);
            f[f.Length - 1] = Lrc(f, f.Length - 1);
            return f;
        }

        internal static byte Lrc(byte[] b, int count)
        {
            byte lrc = 0;
            for (int i = 0; i < count; i++)
                lrc ^= b[i];
            return lrc;
        }

        // The same rule as the host's StringTable stand-in: "DF", then the key's 32 bits in five
        // 7-bit groups (shift 28 down to 0), bit 8 set on all but the last, as uppercase hex.
        private static string Tag(int key)
        {
            uint bits = (uint)key;
            StringBuilder text = new StringBuilder("DF", 12);
            for (int shift = 28; shift >= 0; shift -= 7)
                text.Append((((bits >> shift) & 0x7F) | (shift > 0 ? 0x80u : 0u)).ToString("X2"));
            return text.ToString();
        }

        private static byte Cmd(int key)
        {
            return (byte)(key & 0x7F);
        }

        /// <summary>Top-level BER-TLV nodes (tag as uppercase hex, value), or null if malformed.</summary>
        internal static List<KeyValuePair<string, byte[]>> ParseTlv(byte[] b)
        {
            List<KeyValuePair<string, byte[]>> nodes = new List<KeyValuePair<string, byte[]>>();
            int p = 0;
            while (p < b.Length)
            {
                string tag = ReadTag(b, ref p);
                if (tag == null || p >= b.Length)
                    return null;
                int len = b[p++];
                if (len >= 0x80)
                {
                    int n = len & 0x7F;
                    if (n == 0 || n > 2 || p + n > b.Length)
                        return null;
                    for (len = 0; n > 0; n--)
                        len = len << 8 | b[p++];
                }
                if (p + len > b.Length)
                    return null;
                byte[] value = new byte[len];
                Array.Copy(b, p, value, 0, len);
                p += len;
                nodes.Add(new KeyValuePair<string, byte[]>(tag, value));
            }
            return nodes;
        }

        /// <summary>One BER tag at p as uppercase hex (null at the end or if cut short).</summary>
        private static string ReadTag(byte[] b, ref int p)
        {
            int start = p;
            if (p >= b.Length)
                return null;
            if ((b[p++] & 0x1F) == 0x1F)
            {
                do
                {
                    if (p >= b.Length)
                        return null;
                } while ((b[p++] & 0x80) != 0);
            }
            return BitConverter.ToString(b, start, p - start).Replace("-", "");
        }

        internal static byte[] Field(string tag, byte[] value)
        {
            MemoryStream f = new MemoryStream();
            for (int i = 0; i < tag.Length; i += 2)
                f.WriteByte(Convert.ToByte(tag.Substring(i, 2), 16));
            if (value.Length >= 0x100)
                f.Write(new byte[] { 0x82, (byte)(value.Length >> 8), (byte)value.Length }, 0, 3);
            else if (value.Length >= 0x80)
                f.Write(new byte[] { 0x81, (byte)value.Length }, 0, 2);
            else
                f.WriteByte((byte)value.Length);
            f.Write(value, 0, value.Length);
            return f.ToArray();
        }

        internal static byte[] Find(List<KeyValuePair<string, byte[]>> fields, string tag)
        {
            foreach (KeyValuePair<string, byte[]> f in fields)
                if (f.Key == tag)
                    return f.Value;
            return null;
        }

        internal static byte[] Concat(params byte[][] parts)
        {
            MemoryStream all = new MemoryStream();
            foreach (byte[] part in parts)
                all.Write(part, 0, part.Length);
            return all.ToArray();
        }

        private static bool Same(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }

        internal static byte[] Ascii(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        internal static string Pan()
        {
            string pan = Environment.GetEnvironmentVariable("LORBETIX_CARD_PAN");
            return string.IsNullOrEmpty(pan) ? "4761739001010119" : pan;
        }

        internal static int EnvInt(string name, int fallback)
        {
            int value;
            return int.TryParse(Environment.GetEnvironmentVariable(name), out value) && value >= 0 ? value : fallback;
        }
    }
}
