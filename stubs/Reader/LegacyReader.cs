// Stand-in for a card reader that speaks the older byte-command protocol of 004's PaymentTerminal,
// kept in memory behind the usb_hid stand-in or on a serial line (SerialReader), and answering
// through a callback. It also speaks the TLV protocol: any message that is not one of its frames
// goes to a TlvReader. Every reply is computed from the request and the reader's state.
// Frames, both ways: [0x02][len hi][len lo][body][XOR of the body]; body [cmd][status][payload]
// (a request whose status has bit 0x80 set carries [name length][name] before the payload).
// Replies: a bare [cmd][status] (240 ready, 241 failed, 245 accepted, 246 out of order) or data
// [cmd][0][payload] in the layouts 004's FrameSender2 lists. A request's payload starts with a
// prefix byte, 0 from the wisepad engine (PaymentTerminal) and 0x10 from the emvswipe one
// (DeviceSession2); they differ only in how check card says it waits (a [mode] data reply, or
// status 245), and command 42 gives the emvswipe engine the rest of the device information (a
// terminal number made from the request counter). It keeps the transactions it ran (the EMV card
// data and reports), its CAPKs (those it ships with and those updated) and a data key (replaced by
// an injected session key, used to encrypt data); a PIN or phone entry waits for the customer and
// can be canceled (or a PIN entry bypassed) meanwhile. Settings (environment variables):
//   LORBETIX_READER_PROTOCOL  "tlv": the reader speaks only the TLV protocol and answers each of
//                             these frames with a TLV resend request.
//   LORBETIX_READER_ASK_AMOUNT "1": an EMV start first asks for the amount (a [1] data reply to
//                             command 4); the amount block (4) goes on to the application list,
//                             the cancel [F4] ends the transaction canceled.
//   LORBETIX_READER_PIN       the PIN the customer types (default 1234).
//   LORBETIX_READER_PHONE     the phone number the customer types (default 5550100).
//   LORBETIX_CARD_DELAY_MS, LORBETIX_CARD_PAN  as for TlvReader.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;

namespace SimulatedReaders
{
    public sealed class LegacyReader
    {
        private enum Stage { None, Amount, SelectApp, Online, Confirm }

        private readonly Action<byte[]> send;
        private readonly TlvReader tlv;
        private readonly object gate = new object();
        private readonly List<byte> received = new List<byte>();
        private readonly Dictionary<string, byte[]> settings = new Dictionary<string, byte[]>();
        private readonly List<byte> upload = new List<byte>();
        private readonly List<byte> data = new List<byte>();
        private readonly List<byte[]> reports = new List<byte[]>();
        private readonly List<byte[]> keys = new List<byte[]> { new byte[] { 0xA0, 0, 0, 0, 0x03, 0x92 }, new byte[] { 0xA0, 0, 0, 0, 0x04, 0xF1 } };
        private byte[] dataKey = Bcd("0123456789ABCDEFFEDCBA9876543210");
        private Timer cardTimer;
        private Timer entryTimer;
        private byte entry;
        private Stage stage;
        private string label;
        private bool hostApproved;
        private int served;

        public LegacyReader(Action<byte[]> send)
        {
            this.send = send;
            tlv = new TlvReader(send);
        }

        /// <summary>Takes the host's bytes: whole messages from the USB stand-in, any pieces from a
        /// serial line.</summary>
        public void Receive(byte[] bytes)
        {
            lock (gate)
            {
                if (received.Count == 0 && (bytes.Length == 0 || bytes[0] != 0x02))
                {
                    tlv.Receive(bytes);     // a message of the TLV protocol
                    return;
                }
                received.AddRange(bytes);
                while (received.Count >= 3 && received.Count >= (received[1] << 8 | received[2]) + 4)
                {
                    int size = (received[1] << 8 | received[2]) + 4;
                    byte[] message = received.GetRange(0, size).ToArray();
                    byte[] body = received.GetRange(3, size - 4).ToArray();
                    received.RemoveRange(0, size);
                    if (TlvReader.Lrc(body, body.Length) != message[size - 1])
                        tlv.Receive(message);
                    else if (Environment.GetEnvironmentVariable("LORBETIX_READER_PROTOCOL") == "tlv")
                        send(TlvReader.Frame(body.Length > 0 ? body[0] : (byte)0, TlvReader.Resend, new byte[0]));
                    else if (body.Length >= 2)
                        Handle(body);
                    if (received.Count > 0 && received[0] != 0x02)
                    {
                        tlv.Receive(received.ToArray());
                        received.Clear();
                    }
                }
            }
        }

        private void Handle(byte[] body)
        {
            byte cmd = body[0];
            if (body.Length == 2 && body[1] != 0)
            {
                if (cmd == 255 && body[1] == 242)
                {
                    StopCard();         // the host's greeting starts a new session: ready
                    StopEntry();
                    stage = Stage.None;
                    Bare(255, 240);
                }
                return;
            }
            int at = (body[1] & 0x80) != 0 && body.Length > 2 ? 3 + body[2] : 2;
            byte[] p = Rest(body, at);
            served++;
            if (cmd == 8)
            {
                string pan = TlvReader.Pan();
                Data(8, TlvReader.Concat(TlvReader.Field("9F1E", TlvReader.Ascii("SIM" + pan.Substring(Math.Max(0, pan.Length - 4)))),
                    TlvReader.Field("9F41", Bcd(served.ToString("D8")))));
            }
            else if (cmd == 122)
            {
                bool session = p.Length > 0 && p[0] == 0x10;
                byte mode = !session && p.Length > 1 ? p[1] : (byte)0;
                StopCard();
                if (session)
                    Bare(122, 245);
                else
                    Data(122, new[] { mode });
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    lock (gate)
                    {
                        if (cardTimer != timer)
                            return;
                        StopCard();
                        Data(122, mode == 1 ? new byte[] { 0, 1 } : Swipe());
                    }
                });
                cardTimer = timer;
                timer.Change(TlvReader.EnvInt("LORBETIX_CARD_DELAY_MS", 300), Timeout.Infinite);
            }
            else if (cmd == 42)
                Data(42, TlvReader.Field("9F1C", TlvReader.Ascii("T" + served.ToString("D7"))));
            else if (cmd == 126)
            {
                Bare(126, cardTimer != null ? (byte)245 : (byte)241);
                StopCard();
            }
            else if (cmd == 134 && stage == Stage.None && Environment.GetEnvironmentVariable("LORBETIX_READER_ASK_AMOUNT") == "1")
            {
                stage = Stage.Amount;
                Data(4, new byte[] { 1 });
            }
            else if ((cmd == 134 && stage == Stage.None) || (cmd == 4 && stage == Stage.Amount && (p.Length == 0 || p[0] != 0xF4)))
            {
                stage = Stage.SelectApp;
                Data(6, TlvReader.Concat(Label("CREDIT"), Label("DEBIT")));
            }
            else if (cmd == 4 && stage == Stage.Amount)
                End(17);                // amount entry canceled
            else if (cmd == 6 && stage == Stage.SelectApp)
            {
                if (p.Length == 0 || p[0] == 0)
                    End(17);            // selection canceled
                else
                {
                    label = (p[0] == 1 ? "CREDIT " : "DEBIT ") + Last4();
                    stage = Stage.Online;
                    Data(18, TlvReader.Concat(TlvReader.Field("50", TlvReader.Ascii(label)), TlvReader.Field("5A", Bcd(TlvReader.Pan()))));
                }
            }
            else if (cmd == 18 && stage == Stage.Online)
            {
                hostApproved = TlvReader.HasApproval(p, 0);
                stage = Stage.Confirm;
                Data(36, TlvReader.Field("50", TlvReader.Ascii(label)));
            }
            else if (cmd == 36 && stage == Stage.Confirm)
                End(p.Length > 0 && p[0] == 1 ? (byte)17 : hostApproved ? (byte)0 : (byte)2);
            else if (cmd == 134 || cmd == 6 || cmd == 18 || cmd == 36)
                Bare(cmd, 246);         // out of the dialogue's order
            else if (cmd == 38)
            {
                byte[] atr = { 0x3B, 0x68, 0x00, 0x00, 0x00, 0x73, 0xC8, 0x40, 0x13, 0x00, 0x90, 0x00 };
                Data(38, TlvReader.Concat(new byte[] { 1, (byte)atr.Length }, atr, Bcd(served.ToString("D20"))));
            }
            else if (cmd == 40)
                Data(40, new byte[] { 1 });
            else if (cmd == 92)
                Bare(92, 245);
            else if (cmd == 110 || cmd == 96)
                Data(cmd, TlvReader.Concat(keys.ConvertAll(k => First(k, 6)).ToArray()));
            else if (cmd == 100 && Values(p).Count == 1 && Values(p)[0].Length == 1 && Values(p)[0][0] >= 1 && Values(p)[0][0] <= keys.Count)
                Data(100, keys[Values(p)[0][0] - 1]);
            else if (cmd == 102 && Values(p).Count == 2)
                Data(102, new[] { (byte)(keys.FindIndex(k => Same(k, 0, Values(p)[0], 5) && k[5] == Values(p)[1][0]) + 1) });
            else if (cmd == 112)
                Enter(112, () => TlvReader.Concat(new byte[] { 0 }, TlvReader.Field("99", PinBlock(Environment.GetEnvironmentVariable("LORBETIX_READER_PIN") ?? "1234", TlvReader.Pan()))));
            else if (cmd == 114)
                Enter(114, () => TlvReader.Concat(new byte[] { 0 }, TlvReader.Ascii(Environment.GetEnvironmentVariable("LORBETIX_READER_PHONE") ?? "5550100")));
            else if (cmd == 10 && entry == 112 && p.Length == 1 && (p[0] == 0xFE || p[0] == 0xFF))
                Leave(new[] { p[0] == 0xFE ? (byte)2 : (byte)1 });   // PIN entry canceled (2) or bypassed (1)
            else if (cmd == 116 && entry == 114)
                Leave(new byte[] { 2 });                            // phone entry canceled
            else if (cmd == 44)
                Data(44, reports.Count > 0 ? TlvReader.Concat(new byte[] { 1 }, Rest(reports[reports.Count - 1], 1)) : new byte[] { 0 });
            else if (cmd == 106)
                Data(106, ReportList());
            else if (cmd == 108 && Values(p).Count == 1 && Values(p)[0].Length == 1 && Values(p)[0][0] >= 1 && Values(p)[0][0] <= reports.Count)
                Data(108, reports[Values(p)[0][0] - 1]);
            else if (cmd == 64 && p.Length == 19 && p[1] >= 13 && p[1] <= 19 && p[12] >= 4 && p[12] <= 12)
                Data(64, TlvReader.Concat(new byte[] { 1 }, TlvReader.Field("99", PinBlock(Digits(p, 13, p[12]), Digits(p, 2, p[1])))));
            else if (cmd == 66 && p.Length >= 3)
                Encrypt(p);
            else if (cmd == 162 && p.Length > 1)
                Inject(p);
            else if (cmd == 80 && p.Length >= 3 && p[2] == 250)
                Data(80, new[] { p.Length > 3 && TlvReader.ParseTlv(Rest(p, 3)) != null ? (byte)1 : (byte)0 });
            else if ((cmd == 120 || cmd == 144) && p.Length > 1)
                Data(cmd, TlvReader.Concat(p, new byte[] { 0x90, 0x00 }));
            else if (cmd == 104 && p.Length >= 3)
                Upload(p);
            else if (cmd == 70 || cmd == 72)
                Settings(cmd, p);
            else
                Bare(cmd, 241);
        }

        /// <summary>70 stores the one TLV after the prefix (245); 72 gives back [1][the stored value] of
        /// the tag after the prefix ([0] when none is stored).</summary>
        private void Settings(byte cmd, byte[] p)
        {
            byte[] rest = Rest(p, 1);
            List<KeyValuePair<string, byte[]>> fields = TlvReader.ParseTlv(rest);
            if (cmd == 70)
            {
                if (fields == null || fields.Count != 1)
                    Bare(70, 246);
                else
                {
                    settings[fields[0].Key] = fields[0].Value;
                    Bare(70, 245);
                }
                return;
            }
            string tag = BitConverter.ToString(rest).Replace("-", "");
            byte[] value;
            if (settings.TryGetValue(tag, out value))
                Data(72, TlvReader.Concat(new byte[] { 1 }, value));
            else
                Data(72, new byte[] { 0 });
        }

        /// <summary>104 is a bulk upload in parts [prefix][count][number from 1][data]: each part but
        /// the last is accepted (245); the last is answered [1] when the whole upload is well-formed
        /// TLV, [0] when not. A CAPK in it (its first 5-byte value, the RID, with the 1-byte index
        /// after it) is kept: it replaces the key of that RID and index or joins the list.</summary>
        private void Upload(byte[] p)
        {
            if (p[2] == 1)
                upload.Clear();
            for (int i = 3; i < p.Length; i++)
                upload.Add(p[i]);
            if (p[2] < p[1])
            {
                Bare(104, 245);
                return;
            }
            List<KeyValuePair<string, byte[]>> fields = TlvReader.ParseTlv(upload.ToArray());
            int rid = fields == null ? -1 : fields.FindIndex(f => f.Value.Length == 5);
            if (rid >= 0 && rid + 1 < fields.Count && fields[rid + 1].Value.Length == 1)
            {
                byte[] key = TlvReader.Concat(fields[rid].Value, fields[rid + 1].Value, upload.ToArray());
                keys.RemoveAll(k => Same(k, 0, key, 6));
                keys.Add(key);
            }
            Data(104, new[] { fields != null ? (byte)1 : (byte)0 });
        }

        /// <summary>112 and 114 wait for the customer (LORBETIX_CARD_DELAY_MS), then answer the
        /// entry; 10 or 116 meanwhile ends it with the result given.</summary>
        private void Enter(byte cmd, Func<byte[]> typed)
        {
            StopEntry();
            entry = cmd;
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (gate)
                {
                    if (entryTimer == timer)
                        Leave(typed());
                }
            });
            entryTimer = timer;
            timer.Change(TlvReader.EnvInt("LORBETIX_CARD_DELAY_MS", 300), Timeout.Infinite);
        }

        private void Leave(byte[] reply)
        {
            byte cmd = entry;
            StopEntry();
            Data(cmd, reply);
        }

        private void StopEntry()
        {
            if (entryTimer != null)
                entryTimer.Dispose();
            entryTimer = null;
            entry = 0;
        }

        /// <summary>66 is the data to encrypt in parts [prefix][count][number from 1][data]: each
        /// part but the last is taken (240); the last is answered [1][TLV C0: the whole, 3DES-ECB under
        /// the data key] ([0] when not a multiple of 8 bytes).</summary>
        private void Encrypt(byte[] p)
        {
            if (p[2] == 1)
                data.Clear();
            data.AddRange(Rest(p, 3));
            if (p[2] < p[1])
            {
                Bare(66, 240);
                return;
            }
            if (data.Count == 0 || data.Count % 8 != 0)
            {
                Data(66, new byte[] { 0 });
                return;
            }
            using (TripleDES des = TripleDES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                byte[] plain = data.ToArray();
                Data(66, TlvReader.Concat(new byte[] { 1 }, TlvReader.Field("C0", des.CreateEncryptor(dataKey, null).TransformFinalBlock(plain, 0, plain.Length))));
            }
        }

        /// <summary>162 injects a session key: the first 16-byte value of the TLV after the prefix
        /// becomes the data key; answered [1][TLV C1: the key's check value, 3 bytes] ([0] when none).</summary>
        private void Inject(byte[] p)
        {
            List<byte[]> values = Values(p);
            byte[] key = values.Find(v => v.Length == 16);
            if (key == null)
            {
                Data(162, new byte[] { 0 });
                return;
            }
            dataKey = key;
            using (TripleDES des = TripleDES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                byte[] check = des.CreateEncryptor(dataKey, null).TransformFinalBlock(new byte[8], 0, 8);
                Data(162, TlvReader.Concat(new byte[] { 1 }, TlvReader.Field("C1", new[] { check[0], check[1], check[2] })));
            }
        }

        /// <summary>The EMV reports, one entry each: tag DF01, DF02, ... with the transaction's
        /// result byte.</summary>
        private byte[] ReportList()
        {
            List<byte[]> list = new List<byte[]>();
            for (int i = 0; i < reports.Count; i++)
                list.Add(TlvReader.Field("DF" + (i + 1).ToString("X2"), new[] { reports[i][0] }));
            return TlvReader.Concat(list.ToArray());
        }

        /// <summary>The values of the TLV after a request's prefix, in order (none when it is not
        /// well-formed).</summary>
        private static List<byte[]> Values(byte[] p)
        {
            List<KeyValuePair<string, byte[]>> fields = TlvReader.ParseTlv(Rest(p, 1));
            return fields == null ? new List<byte[]>() : fields.ConvertAll(f => f.Value);
        }

        private static byte[] Rest(byte[] p, int from)
        {
            byte[] rest = new byte[Math.Max(0, p.Length - from)];
            Array.Copy(p, Math.Min(from, p.Length), rest, 0, rest.Length);
            return rest;
        }

        private static byte[] First(byte[] b, int count)
        {
            byte[] first = new byte[count];
            Array.Copy(b, first, count);
            return first;
        }

        private static bool Same(byte[] a, int at, byte[] b, int count)
        {
            if (a.Length < at + count || b.Length < count)
                return false;
            for (int i = 0; i < count; i++)
                if (a[at + i] != b[i])
                    return false;
            return true;
        }

        /// <summary>count digits of the BCD field at p[at].</summary>
        private static string Digits(byte[] p, int at, int count)
        {
            return BitConverter.ToString(p, at, (count + 1) / 2).Replace("-", "").Substring(0, count);
        }

        /// <summary>A PIN as an ISO 9564 format 0 block: the PIN field XOR the 12 digits of the card
        /// number before its check digit.</summary>
        private static byte[] PinBlock(string pin, string pan)
        {
            byte[] pinField = Bcd(("0" + pin.Length.ToString("X") + pin).PadRight(16, 'F'));
            byte[] panField = Bcd(("0000" + pan.Substring(pan.Length - 13, 12)));
            for (int i = 0; i < 8; i++)
                pinField[i] ^= panField[i];
            return pinField;
        }

        private void End(byte result)
        {
            stage = Stage.None;
            byte[] report = TlvReader.Concat(new[] { result }, TlvReader.Field("50", TlvReader.Ascii(label ?? "")), TlvReader.Field("5A", Bcd(TlvReader.Pan())));
            reports.Add(report);
            Data(134, report);
        }

        /// <summary>A swipe in FrameParser's format 0x54: PAN (length, first 6 and last 4 digits),
        /// expiry two years on, name, service code 201.</summary>
        private static byte[] Swipe()
        {
            string pan = TlvReader.Pan();
            byte[] name = new byte[26];
            TlvReader.Ascii("TEST/CARD").CopyTo(name, 0);
            return TlvReader.Concat(new byte[] { 0x54, 0, 0xE8, (byte)pan.Length }, Bcd(pan.Substring(0, 6)), Bcd(Last4()),
                Bcd(DateTime.Now.AddYears(2).ToString("yyMM")), name, new byte[] { 0x02, 0x01 });
        }

        private static byte[] Label(string kind)
        {
            byte[] text = TlvReader.Ascii(kind + " " + Last4());
            return TlvReader.Concat(new[] { (byte)text.Length }, text);
        }

        private static string Last4()
        {
            string pan = TlvReader.Pan();
            return pan.Substring(Math.Max(0, pan.Length - 4));
        }

        private static byte[] Bcd(string digits)
        {
            if (digits.Length % 2 != 0)
                digits += "F";
            byte[] b = new byte[digits.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = Convert.ToByte(digits.Substring(i * 2, 2), 16);
            return b;
        }

        private void StopCard()
        {
            if (cardTimer != null)
                cardTimer.Dispose();
            cardTimer = null;
        }

        private void Bare(byte cmd, byte status)
        {
            send(Wire(new[] { cmd, status }));
        }

        private void Data(byte cmd, byte[] payload)
        {
            send(Wire(TlvReader.Concat(new byte[] { cmd, 0 }, payload)));
        }

        private static byte[] Wire(byte[] body)
        {
            return TlvReader.Concat(new byte[] { 0x02, (byte)(body.Length >> 8), (byte)body.Length }, body, new[] { TlvReader.Lrc(body, body.Length) });
        }
    }
}
