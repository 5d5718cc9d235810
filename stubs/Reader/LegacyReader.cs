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
// terminal number made from the request counter). Settings (environment variables):
//   LORBETIX_READER_PROTOCOL  "tlv": the reader speaks only the TLV protocol and answers each of
//                             these frames with a TLV resend request.
//   LORBETIX_READER_ASK_AMOUNT "1": an EMV start first asks for the amount (a [1] data reply to
//                             command 4); the amount block (4) goes on to the application list,
//                             the cancel [F4] ends the transaction canceled.
//   LORBETIX_READER_PIN       the PIN the customer types (default 1234).
//   LORBETIX_CARD_DELAY_MS, LORBETIX_CARD_PAN  as for TlvReader.
using System;
using System.Collections.Generic;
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
        private Timer cardTimer;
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
                    stage = Stage.None;
                    Bare(255, 240);
                }
                return;
            }
            int at = (body[1] & 0x80) != 0 && body.Length > 2 ? 3 + body[2] : 2;
            byte[] p = new byte[Math.Max(0, body.Length - at)];
            Array.Copy(body, Math.Min(at, body.Length), p, 0, p.Length);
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
            else if (cmd == 110)
                Data(110, new byte[] { 0xA0, 0, 0, 0, 0x03, 0x92, 0xA0, 0, 0, 0, 0x04, 0xF1 });   // the keys it ships with
            else if (cmd == 112)
                Data(112, TlvReader.Concat(new byte[] { 0 }, TlvReader.Field("99", PinBlock())));
            else if ((cmd == 120 || cmd == 144) && p.Length > 1)
                Data(cmd, TlvReader.Concat(p, new byte[] { 0x90, 0x00 }));
            else if (cmd == 104 && p.Length >= 3)
                Upload(p);
            else if (cmd == 70 || cmd == 72)
                Settings(cmd, p);
            else
                Bare(cmd, 241);
        }

        /// <summary>70 stores the one TLV after the prefix (245); 72 gives back the stored TLV of the
        /// tag after the prefix (241 when none is stored).</summary>
        private void Settings(byte cmd, byte[] p)
        {
            byte[] rest = new byte[Math.Max(0, p.Length - 1)];
            Array.Copy(p, Math.Min(1, p.Length), rest, 0, rest.Length);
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
                Data(72, TlvReader.Field(tag, value));
            else
                Bare(72, 241);
        }

        /// <summary>104 is a bulk upload in parts [prefix][count][number from 1][data]: each part but
        /// the last is accepted (245); the last is answered [1] when the whole upload is well-formed
        /// TLV, [0] when not.</summary>
        private void Upload(byte[] p)
        {
            if (p[2] == 1)
                upload.Clear();
            for (int i = 3; i < p.Length; i++)
                upload.Add(p[i]);
            if (p[2] < p[1])
                Bare(104, 245);
            else
                Data(104, new[] { TlvReader.ParseTlv(upload.ToArray()) != null ? (byte)1 : (byte)0 });
        }

        /// <summary>The PIN typed (LORBETIX_READER_PIN, default 1234) as an ISO 9564 format 0 block: the
        /// PIN field XOR the 12 digits of the card number before its check digit.</summary>
        private static byte[] PinBlock()
        {
            string pin = Environment.GetEnvironmentVariable("LORBETIX_READER_PIN") ?? "1234";
            string pan = TlvReader.Pan();
            byte[] pinField = Bcd(("0" + pin.Length.ToString("X") + pin).PadRight(16, 'F'));
            byte[] panField = Bcd(("0000" + pan.Substring(pan.Length - 13, 12)));
            for (int i = 0; i < 8; i++)
                pinField[i] ^= panField[i];
            return pinField;
        }

        private void End(byte result)
        {
            stage = Stage.None;
            Data(134, TlvReader.Concat(new[] { result }, TlvReader.Field("50", TlvReader.Ascii(label ?? "")), TlvReader.Field("5A", Bcd(TlvReader.Pan()))));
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
