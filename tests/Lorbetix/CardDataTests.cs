using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static Tests.Lorbetix.TlvCodecsTests;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The card-data frames that FrameParser (wisepad) and PacketDecoder (emvswipe) decode, read
    /// back through ToDictionary. The separator that the parsers strip from BitConverter's hex is a
    /// hidden string, so hex fields keep BitConverter's dashes (Dashed); PacketDecoder's keys and its
    /// masked-PAN filler are hidden strings too and are named through the lookup. Fields that the
    /// parsers cut out of dashed hex by digit count are left unchecked. FrameParser reports its errors to
    /// PaymentTerminal's listener, PacketDecoder to DeviceSession2's event sink and on to
    /// DeviceController's listener.
    /// </summary>
    [Collection("UsbHid")]
    public class CardDataTests
    {
        // PacketDecoder's keys and its masked-PAN filler, hidden strings named by their keys.
        private const int Format = -1170965810, MaskedPan = -1170977848, Pan = -1170977832, Expiry = -1170977838,
            Name = -1170977819, Ksn = -1170972846, Track1Length = -1170978790, Track2Length = -1170978769,
            Track3Length = -1170978768, Tracks = -1170978747, Track1 = -1170978652, Track2 = -1170978621,
            Track3 = -1170978578, RawName = -1170978731, RandomNumber = -1170988262, DataKsn = -1170978677,
            Filler = -1170970625;

        private static string Dashed(string hex)
        {
            return string.Join("-", Enumerable.Range(0, hex.Length / 2).Select(i => hex.Substring(i * 2, 2)));
        }

        private static string Repeat(string hex, int count)
        {
            return string.Concat(Enumerable.Repeat(hex, count));
        }

        /// <summary>A frame of the given length, zero except for the hex parts at their offsets.</summary>
        private static byte[] Frame(int length, params object[] offsetsAndHex)
        {
            byte[] frame = new byte[length];
            for (int i = 0; i < offsetsAndHex.Length; i += 2)
            {
                byte[] part = Bytes((string)offsetsAndHex[i + 1]);
                Array.Copy(part, 0, frame, (int)offsetsAndHex[i], part.Length);
            }
            return frame;
        }

        private static string Text(string text, int size)
        {
            return BitConverter.ToString(Encoding.ASCII.GetBytes(text.PadRight(size, '\0'))).Replace("-", string.Empty);
        }

        private static Dictionary<string, string> Wisepad(byte[] frame)
        {
            return new FrameParser(frame, PaymentTerminal.GetInstance()).ToDictionary();
        }

        private static Dictionary<string, string> Emvswipe(byte[] frame)
        {
            return new PacketDecoder(frame, DeviceSession2.GetInstance(null)).ToDictionary();
        }

        private static string Field(Dictionary<string, string> values, int key)
        {
            return values[StringTable.fns(key)];
        }

        /// <summary>The error PaymentTerminal reports to its listener during the parse, as "ERROR text".</summary>
        private static string WisepadReported(Action parse)
        {
            Listener<IBluetoothEvents> events = new Listener<IBluetoothEvents>();
            PaymentTerminal.GetInstance().SetListener(events.Proxy);
            parse();
            object[] error = events.Next(500, PlainChannelTests.Error, typeof(DeviceError), typeof(string));
            return error == null ? string.Empty : error[0] + " " + error[1];
        }

        /// <summary>The error DeviceSession2 reports during the parse, through DeviceController's listener.</summary>
        private static string EmvswipeReported(Action parse)
        {
            Listener<AudioRouteType> events = new Listener<AudioRouteType>();
            DeviceController.Create(null).SetCardReader(events.Proxy);
            parse();
            object[] error = events.Next(500, "OnBuzzerResult", typeof(CardData2), typeof(string));
            return error == null ? string.Empty : error[0] + " " + error[1];
        }

        private static readonly string Ksn10 = "FFFF9876543210E00001", Tracks64 = "A1" + Repeat("00", 62) + "B2";

        // 0x16: PAN length, 2 leading and 2 trailing PAN bytes, expiry, 26-byte name, KSN, 64 bytes of tracks.
        private static readonly byte[] Format16 = Frame(108, 0, "1610", 2, "4761", 4, "1234", 6, "2512",
            8, Text("JOHN SMITH", 26), 34, Ksn10, 44, Tracks64);

        [Fact]
        public void Format16FillsThePanGapWithZerosAndKeepsTheNameUpToItsFirstSpace()
        {
            Dictionary<string, string> values = Wisepad(Format16);
            Assert.Equal("22", values[FieldKeys.boy]);
            Assert.Equal("47-61" + "000000" + "12-34", values["5012"]);
            Assert.Equal("25-12", values["5010"]);
            Assert.Equal("JOHN", values["5011"]);
            Assert.Equal("JOHN SMITH", values["5013"]);
            Assert.Equal(Dashed(Ksn10), values["5025"]);
            Assert.Equal(Dashed(Tracks64), values["5042"]);

            values = Emvswipe(Format16);
            Assert.Equal("22", Field(values, Format));
            Assert.Equal("47-61" + Repeat(StringTable.fns(Filler), 6) + "12-34", Field(values, MaskedPan));
            Assert.Equal("25-12", Field(values, Expiry));
            Assert.Equal("JOHN SMITH", Field(values, RawName));
            Assert.Equal(Dashed(Ksn10), Field(values, Ksn));
            Assert.Equal(Dashed(Tracks64), Field(values, Tracks));
        }

        // 0x54, presence bits 128 (PAN), 64 (expiry), 16 (KSN), 8 (service code) and 2 (track 2):
        // 3 + 6 + 2 + 10 + 2 + 24 bytes; name, track 1 and track 3 are absent.
        private static readonly string Track24 = "C3" + Repeat("00", 22) + "D4";
        private static readonly byte[] Format54 = Frame(47, 0, "5400DA", 3, "10476173", 7, "1234", 9, "2612",
            11, Ksn10, 21, "0201", 23, Track24);

        [Fact]
        public void Format54ReadsOnlyTheFieldsItsPresenceBitsName()
        {
            Dictionary<string, string> values = Wisepad(Format54);
            Assert.Equal("54", values[FieldKeys.boy]);
            Assert.Equal("47-61-73" + "000" + "12-34", values["5012"]);
            Assert.Equal("26-12", values["5010"]);
            Assert.Equal(Dashed(Ksn10), values["5025"]);
            Assert.Equal(Dashed(Track24), values["5056"]);
            Assert.Equal(string.Empty, values["5011"]);
            Assert.Equal(string.Empty, values["5060"]);
            Assert.Equal(string.Empty, values["5047"]);

            values = Emvswipe(Format54);
            Assert.Equal("54", Field(values, Format));
            Assert.Equal("47-61-73" + Repeat(StringTable.fns(Filler), 3) + "12-34", Field(values, MaskedPan));
            Assert.Equal("26-12", Field(values, Expiry));
            Assert.Equal(Dashed(Ksn10), Field(values, Ksn));
            Assert.Equal(Dashed(Track24), Field(values, Track2));
            Assert.Equal(string.Empty, Field(values, Name));
            Assert.Equal(string.Empty, Field(values, Track1));
            Assert.Equal(string.Empty, Field(values, Track3));
        }

        // 0x36: 3 leading PAN bytes, name, KSN, the two track lengths (255: absent), 120 bytes of tracks.
        private static readonly string Tracks120 = "E5" + Repeat("00", 118) + "F6";
        private static readonly byte[] Format36 = Frame(167, 0, "3613", 2, "476173", 5, "1234", 7, "2712",
            9, Text("JANE DOE", 26), 35, Ksn10, 45, "FF25", 47, Tracks120);

        [Fact]
        public void Format36ReadsTrackLengthsWith255AsZero()
        {
            Dictionary<string, string> values = Wisepad(Format36);
            Assert.Equal("36", values[FieldKeys.boy]);
            Assert.Equal("47-61-73" + "000000" + "12-34", values["5012"]);
            Assert.Equal("27-12", values["5010"]);
            Assert.Equal("JANE DOE", values["5011"]);
            Assert.Equal(Dashed(Ksn10), values["5025"]);
            Assert.Equal("0", values["5031"]);
            Assert.Equal("37", values["5032"]);
            Assert.Equal(Dashed(Tracks120), values["5042"]);

            values = Emvswipe(Format36);
            Assert.Equal("36", Field(values, Format));
            Assert.Equal("47-61-73" + Repeat(StringTable.fns(Filler), 6) + "12-34", Field(values, MaskedPan));
            Assert.Equal("JANE DOE", Field(values, Name));
            Assert.Equal("0", Field(values, Track1Length));
            Assert.Equal("37", Field(values, Track2Length));
            Assert.Equal(Dashed(Tracks120), Field(values, Tracks));
        }

        [Fact]
        public void Format1CReadsTrackStatusesAndLengthsBeforeTheTracks()
        {
            byte[] frame = Frame(187, 0, "1C10", 2, "476173", 5, "1234", 7, "2812", 9, Text("A B", 26),
                35, Ksn10, 45, "01022550", 49, Tracks120, 169, "1122334455667788", 177, Ksn10);
            Dictionary<string, string> values = Wisepad(frame);
            Assert.Equal("28", values[FieldKeys.boy]);
            Assert.Equal("47-61-73" + "000" + "12-34", values["5012"]);
            Assert.Equal("28-12", values["5010"]);
            Assert.Equal("A B", values["5011"]);
            Assert.Equal(Dashed(Ksn10), values["5025"]);
            Assert.Equal("1", values["6181"]);
            Assert.Equal("2", values["6182"]);
            Assert.Equal("37", values["5031"]);
            Assert.Equal("80", values["5032"]);
            Assert.Equal(Dashed(Tracks120), values["5042"]);
        }

        [Fact]
        public void FrameParserReportsACommunicationErrorForFramesShorterThanTheirLayout()
        {
            byte[][] frames =
            {
                new byte[0],
                Format16.Take(107).ToArray(),
                Format54.Take(46).ToArray(),
                Format36.Take(166).ToArray(),
                Frame(186, 0, "1C10"),
                Frame(7, 0, "60"),
            };
            foreach (byte[] frame in frames)
            {
                Dictionary<string, string> values = null;
                string log = WisepadReported(() => values = Wisepad(frame));
                Assert.Contains(DeviceError.COMM_ERROR + " " + Messages.eft, log);
                Assert.Equal(string.Empty, values["5012"]);
                Assert.Equal(string.Empty, values["5025"]);
            }
        }

        // 0x46: PAN length and 10 PAN bytes, expiry, KSN, track 2 and 3 lengths, 40 and 108 bytes
        // of track text, an 8-byte random number; no service code in a 182-byte frame.
        [Fact]
        public void Format46CutsTheTrackTextsToTheirLengthsAndReadsTheRandomNumber()
        {
            string track2 = "0123456789ABCDEF0123456789ABCDEF01234567", track3 = Repeat("9876543210", 10) + "ABCDEFGH";
            byte[] frame = Frame(182, 0, "4602", 2, "4761739900001234FFFF", 12, "2912", 14, Ksn10, 24, "141E",
                26, Text(track2, 40), 66, Text(track3, 108), 174, "1122334455667788");
            Dictionary<string, string> values = Emvswipe(frame);
            Assert.Equal("46", Field(values, Format));
            Assert.Equal("47", Field(values, Pan));
            Assert.Equal("29-12", Field(values, Expiry));
            Assert.Equal(Dashed(Ksn10), Field(values, Ksn));
            Assert.Equal("20", Field(values, Track2Length));
            Assert.Equal("30", Field(values, Track3Length));
            // Track 2 keeps ((20 + 1) / 2 + 1) * 2 = 22 characters, track 3 ((30 + 1) / 2 + 2) * 2 = 34.
            Assert.Equal("0123456789ABCDEF012345", Field(values, Track2));
            Assert.Equal("9876543210987654321098765432109876", Field(values, Track3));
            Assert.Equal("11-22-33-44-55-66-77-88", Field(values, RandomNumber));
        }

        // 0x55: PAN, expiry, 16-byte data KSN and KSN, track lengths, 40 and 104 bytes of tracks.
        [Fact]
        public void Format55ReadsTheDataKsnBeforeTheKsn()
        {
            string dataKsn = "0102030405060708090A0B0C0D0E0F10", ksn = "A1A2A3A4A5A6A7A8A9AAABACADAEAFB0";
            string track2 = "C1" + Repeat("00", 38) + "C2", track3 = "D1" + Repeat("00", 102) + "D2";
            byte[] frame = Frame(192, 0, "5502", 2, "47617399", 12, "3012", 14, dataKsn, 30, ksn, 46, "2545",
                48, track2, 88, track3);
            Dictionary<string, string> values = Emvswipe(frame);
            Assert.Equal("55", Field(values, Format));
            Assert.Equal("47", Field(values, Pan));
            Assert.Equal("30-12", Field(values, Expiry));
            Assert.Equal(Dashed(dataKsn), Field(values, DataKsn));
            Assert.Equal(Dashed(ksn), Field(values, Ksn));
            Assert.Equal("37", Field(values, Track2Length));
            Assert.Equal("69", Field(values, Track3Length));
            Assert.Equal(Dashed(track2), Field(values, Track2));
            Assert.Equal(Dashed(track3), Field(values, Track3));
        }

        // 0x64: PAN, expiry, random number, 16-byte KSN, track lengths, 24 and 56 bytes of tracks;
        // no service code in a 115-byte frame.
        [Fact]
        public void Format64ReadsTheRandomNumberBeforeTheKsn()
        {
            string ksn = "A1A2A3A4A5A6A7A8A9AAABACADAEAFB0", track3 = "E1" + Repeat("00", 54) + "E2";
            byte[] frame = Frame(115, 0, "6410", 2, "476173", 5, "1234", 7, "3112", 9, "1122334455667788",
                17, ksn, 33, "2545", 35, Track24, 59, track3);
            Dictionary<string, string> values = Emvswipe(frame);
            Assert.Equal("64", Field(values, Format));
            Assert.Equal("47-61-73" + Repeat(StringTable.fns(Filler), 3) + "12-34", Field(values, MaskedPan));
            Assert.Equal("31-12", Field(values, Expiry));
            Assert.Equal("11-22-33-44-55-66-77-88", Field(values, RandomNumber));
            Assert.Equal(Dashed(ksn), Field(values, Ksn));
            Assert.Equal("37", Field(values, Track2Length));
            Assert.Equal("69", Field(values, Track3Length));
            Assert.Equal(Dashed(Track24), Field(values, Track2));
            Assert.Equal(Dashed(track3), Field(values, Track3));
        }

        /// <summary>
        /// A 0x60 frame: mask E440 (config word, PAN, expiry, KSN, and the last field: additional
        /// data on wisepad, the PAN on emvswipe) over 32 bytes of cipher text and one trailing byte.
        /// The built-in 3DES key is a hidden string whose placeholder is no 3DES key, so the
        /// decryption is refused and leaves zeros: the first block reads as zeros (config word and
        /// PAN) and each later byte as the cipher byte 8 before it (the chaining XOR). The plain
        /// text is 00x8, 25 12 (expiry), 02 88 (a 2-digit KSN), 02 AB 00x9 (2 digits), 00x8 and the
        /// check byte, 85 less the sum of the rest: 85 - (0x25 + 0x12 + 2 + 0x88 + 2 + 0xAB) =
        /// 85 - 366 = -281 = 0xE7 modulo 256.
        /// </summary>
        private static byte[] Format60(string check)
        {
            return Frame(40, 0, "6002000000E440", 7, "25120288" + "02AB" + Repeat("00", 17) + check + Repeat("5A", 8));
        }

        [Fact]
        public void Format60ChainsTheBlocksAndReadsTheFieldsOnlyWhenTheCheckByteMatches()
        {
            Dictionary<string, string> values = null;
            Assert.DoesNotContain(Messages.eft, WisepadReported(() => values = Wisepad(Format60("E7"))));
            Assert.Equal("60", values[FieldKeys.boy]);
            Assert.Equal("25-12", values["5010"]);
            Assert.Equal("88", values["5025"]);
            Assert.Equal("AB", values["5014"]);
            Assert.DoesNotContain(Messages.efp, EmvswipeReported(() => values = Emvswipe(Format60("E7"))));
            Assert.Equal("60", Field(values, Format));
            Assert.Equal("25-12", Field(values, Expiry));
            Assert.Equal("88", Field(values, Ksn));
            Assert.Equal("AB", Field(values, Pan));

            Assert.Contains(DeviceError.COMM_ERROR + " " + Messages.eft, WisepadReported(() => values = Wisepad(Format60("E8"))));
            Assert.Equal("60", values[FieldKeys.boy]);
            Assert.Equal(string.Empty, values["5010"]);
            Assert.Equal(string.Empty, values["5025"]);
            Assert.Contains(ErrorCode2.efx + " " + Messages.efp, EmvswipeReported(() => values = Emvswipe(Format60("E8"))));
            Assert.Equal(string.Empty, Field(values, Expiry));
            Assert.Equal(string.Empty, Field(values, Ksn));
        }

        [Fact]
        public void Format60RejectsAdditionalDataLongerThanItsTwentyDigits()
        {
            // Length 21 instead of 2: the check byte drops by 19 (0xE7 - 0x13 = 0xD4).
            byte[] frame = Format60("D4");
            frame[7 + 4] = 0x15;
            Dictionary<string, string> values = null;
            Assert.Contains(DeviceError.COMM_ERROR + " " + Messages.eft, WisepadReported(() => values = Wisepad(frame)));
            Assert.Equal("25-12", values["5010"]);
            Assert.Equal(string.Empty, values["5014"]);
        }
    }
}
