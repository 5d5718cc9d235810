using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The BER-TLV parsers (TlvParser, TlvDecoder, TlvCodec) and encoders (TlvCodec2, TlvCodec).
    /// The parsers render bytes with BitConverter and strip a separator that is a hidden string,
    /// so the expected hex goes through the same lookup (Rendered).
    /// </summary>
    public class TlvCodecsTests
    {
        /// <summary>
        /// Two hex characters per byte; an odd trailing character is dropped, so "5F2A02097" gives
        /// four bytes. Non-hex text makes Convert.ToByte throw.
        /// </summary>
        internal static byte[] Bytes(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        private static string Rendered(string hex)
        {
            // Expected values take the same rendering as the parsers' output, so they match
            // whatever separator the lookup removes.
            return BitConverter.ToString(Bytes(hex)).Replace(StringTable.fns(-1170978182), string.Empty);
        }

        /// <summary>
        /// 200 bytes is above 127, so its length needs the long form 81 C8 (0xC8 = 200).
        /// </summary>
        private static readonly string LongValue = string.Concat(Enumerable.Repeat("AB", 200));

        // A constructed E1 holding 9F02 (two-byte tag) and 5A, a three-byte tag DF8101 with a
        // 200-byte value (length 81 C8), and 5F2A.
        private static readonly string Nested = "E113" + "9F0206000000001000" + "5A084761739001010010"
            + "DF810181C8" + LongValue + "5F2A020978";

        [Fact]
        public void EachParserReadsNestedMultiByteTagsAndLongLengthsIntoSortedNodes()
        {
            var parsers = new Func<byte[], List<TlvNode>>[] { TlvParser.ParseTlv, TlvDecoder.ParseNodes, global::Lorbetix.BBDevice.ClassicDesktop.TlvCodec.Parse };
            foreach (var parse in parsers)
            {
                List<TlvNode> nodes = parse(Bytes(Nested));
                // The input order is E1, DF8101, 5F2A; the parsers sort nodes by tag text, so 5F2A
                // comes first and E1 last.
                Assert.Equal(new[] { Rendered("5F2A"), Rendered("DF8101"), Rendered("E1") }, nodes.Select(n => n.Tag));
                Assert.Equal(Rendered("0978"), nodes[0].ValueHex);
                // Length holds the raw length bytes, not the number 200.
                Assert.Equal(Rendered("81C8"), nodes[1].Length);
                Assert.Equal(Rendered(LongValue), nodes[1].ValueHex);
                Assert.False(nodes[1].IsConstructed);
                TlvNode template = nodes[2];
                Assert.True(template.IsConstructed);
                // Children are sorted as well: 5A before 9F02, which makes 9F02 Children[1].
                Assert.Equal(new[] { Rendered("5A"), Rendered("9F02") }, template.Children.Select(n => n.Tag));
                Assert.Equal(Rendered("000000001000"), template.Children[1].ValueHex);
            }
        }

        [Fact]
        public void ParseStopsAtAZeroTagCutsAnOverlongValueAndRejectsLengthsAbove24Bits()
        {
            // A zero tag byte ends parsing, so the 5A after it is never read.
            Assert.Single(TlvParser.ParseTlv(Bytes("5A01AA" + "00" + "5A01BB")));
            // The length claims 5 bytes but only 2 follow; the value is cut to what is there.
            Assert.Equal(Rendered("AABB"), TlvParser.ParseTlv(Bytes("5A05AABB"))[0].ValueHex);
            // 84 asks for four length bytes, above 24 bits; that element is rejected and the node
            // before it is kept.
            List<TlvNode> nodes = TlvParser.ParseTlv(Bytes("5A01AA" + "9F0284010000000102"));
            Assert.Equal(new[] { Rendered("5A") }, nodes.Select(n => n.Tag));
            // Non-hex text makes TryDecodeTlv return null, not an empty list.
            Assert.Null(TlvParser.TryDecodeTlv("5A01G0"));
        }

        [Fact]
        public void TagSearchFindsTopLevelByBinarySearchAndChildrenRecursively()
        {
            List<TlvNode> nodes = TlvParser.ParseTlv(Bytes(Nested));
            Assert.Equal(Rendered("0978"), TlvParser.FindTagNode(nodes, Rendered("5F2A")).ValueHex);
            // 9F02 lives only inside E1, so the top-level search misses, and a miss gives a node
            // with the tag and an empty value, not null.
            TlvNode miss = TlvParser.FindTagNode(nodes, Rendered("9F02"));
            Assert.Equal(Rendered("9F02"), miss.Tag);
            Assert.Equal(string.Empty, miss.ValueHex);
            // The recursive search matches a lower-case tag and descends into E1.
            Assert.Equal(Rendered("4761739001010010"), TlvParser.FindTagNodeRecursive(nodes, Rendered("5A").ToLower()).ValueHex);
            // Unlike FindTagNode, the recursive search returns null on a miss.
            Assert.Null(TlvParser.FindTagNodeRecursive(nodes, Rendered("9F03")));
        }

        [Fact]
        public void TagMapsHoldTopLevelTagsUnderBothCasesWithUppercaseValues()
        {
            // Lower-case input still gives upper-case values, stored under both the upper- and
            // lower-case tag.
            Dictionary<string, string> map = TlvParser.DecodeToDictionary("5f2a020978" + "9f0203abcdef");
            Assert.Equal(Rendered("ABCDEF"), map[Rendered("9F02")]);
            Assert.Equal(Rendered("ABCDEF"), map[Rendered("9F02").ToLower()]);
            Assert.Equal(Rendered("0978"), TlvParser.DecodeToTagMap("5f2a020978")[Rendered("5F2A")]);
            // Odd-length text gives an empty map, not an exception.
            Assert.Empty(TlvParser.DecodeToTagMap("5F2A02097"));
        }

        [Fact]
        public void BerLengthsAreOneByteBelow128AndCountedLongFormAbove()
        {
            // 127 is the last one-byte length; 300 = 0x12C needs two bytes (82 01 2C), 65536 =
            // 0x10000 needs three.
            Assert.Equal("05", TlvCodec2.EncodeLength(5));
            Assert.Equal("7F", TlvCodec2.EncodeLength(127));
            Assert.Equal("8180", TlvCodec2.EncodeLength(128));
            Assert.Equal("82012C", TlvCodec2.EncodeLength(300));
            Assert.Equal("83010000", TlvCodec2.EncodeLength(65536));
            // TlvCodec writes lower-case hex, unlike TlvCodec2.
            Assert.Equal("81c8", global::Lorbetix.BBDevice.ClassicDesktop.TlvCodec.EncodeLength(200));
            Assert.Equal("821000", TlvDecoder.EncodeLength(4096));
        }

        [Fact]
        public void ANestedTemplateEncodedByTlvCodec2DecodesBack()
        {
            // Inner is 9 bytes for 9F02 plus 3 + 3 + 300 for DF8101, 315 = 0x13B in all, so E1
            // needs the long form 82 01 3B.
            string inner = TlvCodec2.AppendLengthPrefixed("9F02", "000000001000") + TlvCodec2.AppendLengthPrefixed("DF8101", string.Concat(Enumerable.Repeat("CD", 300)));
            // A null value encodes as a zero length, giving 5A with an empty value.
            string tlv = TlvCodec2.AppendLengthPrefixed("E1", inner) + TlvCodec2.AppendLengthPrefixed("5A", null);
            Assert.StartsWith("E18201", tlv);
            List<TlvNode> nodes = TlvParser.TryDecodeTlv(tlv);
            Assert.Equal(new[] { Rendered("5A"), Rendered("E1") }, nodes.Select(n => n.Tag));
            Assert.Equal(string.Empty, nodes[0].ValueHex);
            Assert.Equal(Rendered("82012C"), nodes[1].Children[1].Length);
            Assert.Equal(Rendered(string.Concat(Enumerable.Repeat("CD", 300))), TlvParser.FindTagNodeRecursive(nodes, Rendered("DF8101")).ValueHex);
        }

        [Fact]
        public void ACommandFieldIsItsTagLengthAndValueOrNullWhenOutOfRange()
        {
            string tag = ResourceKeys.LookupText11;
            Assert.Equal(tag + "01" + "05", TlvCodec2.EncodeField(5, tag));
            // A number field holds one byte, so 256 gives null.
            Assert.Null(TlvCodec2.EncodeField(256, tag));
            // Here "42" goes out as two bytes, 0042, with length 02.
            Assert.Equal(ResourceKeys.LookupText161 + "02" + "0042", TlvCodec2.EncodeField("42", ResourceKeys.LookupText161));
        }

        [Fact]
        public void HexTextWithANonHexCharacterIsRefused()
        {
            // An odd length fails the check as well as a bad character; letter case does not
            // matter.
            Assert.Throws<HexFormatException>(() => TlvCodec2.HexStringToBytes("0G"));
            Assert.False(TlvCodec2.IsValidHex("ABC"));
            Assert.True(TlvCodec2.IsValidHex("abCD"));
        }

        [Fact]
        public void ALookedUpTagEncodesAndParsesBackAsOnePrimitiveTag()
        {
            string tag = StringTable.Get(-1170958871);
            List<TlvNode> nodes = TlvParser.TryDecodeTlv(TlvCodec2.AppendLengthPrefixed(tag, "01"));
            Assert.Single(nodes);
            Assert.Equal(Rendered(tag), nodes[0].Tag);
            Assert.False(nodes[0].IsConstructed);
            Assert.Equal("01", nodes[0].ValueHex);
        }

        [Fact]
        public void ACaKeyChecksumIsSha1OverRidIndexModulusAndExponentAndARecordNeedsFixedFieldSizes()
        {
            var record = new CapkRecord { Rid = "A000000003", Index = "01", HashAlgorithm = "01", Modulus = "C0FFEE1234", Exponent = "03", ExpiryDate = "2512" };
            record.Checksum = TlvCodec2.ComputeKeyDigest(record);
            // The SHA-1 digest is 40 upper-case hex characters; MessageCodec gives the same digest
            // in the parsers' rendering.
            Assert.Equal("59D228CC576045F7C14038BD2066CF577F38976B", record.Checksum);
            Assert.Equal(Rendered(record.Checksum), MessageCodec.ComputeSha1Digest(record));
            Assert.True(MessageCodec.IsValidCardRecord(record));
            Assert.True(TlvCodec2.IsValidKeySet(record));
            // A two-byte exponent fails both record checks, while the one-byte "03" passed.
            record.Exponent = "0103";
            Assert.False(MessageCodec.IsValidCardRecord(record));
            Assert.False(TlvCodec2.IsValidKeySet(record));
        }
    }
}
