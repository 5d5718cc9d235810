using System;
using Xunit;
using static Tests.Lorbetix.TlvCodecsTests;

namespace Tests.Lorbetix
{
    /// <summary>
    /// DES, triple DES, the CBC MAC and the check bytes. The expected values are the published DES
    /// vector (key 133457799BBCDFF1), RFC 4493's AES-CMAC examples, and openssl enc runs of
    /// -des-ecb, -des-cbc, -des-ede-ecb, -des-ede3-ecb and -des-ede-cbc with -nopad.
    /// </summary>
    public class CryptoTests
    {
        /// <summary>
        /// K1, K2 and K3 are 8-byte DES keys. K1+K2 is a 16-byte two-key triple DES key and
        /// K1+K2+K3 a 24-byte three-key one.
        /// </summary>
        private const string K1 = "0123456789ABCDEF";
        private const string K2 = "FEDCBA9876543210";
        private const string K3 = "89ABCDEF01234567";
        /// <summary>
        /// 24 bytes, three whole DES blocks, so the -nopad vectors apply without padding.
        /// </summary>
        private const string Plain = "4E6F77206973207468652074696D6520666F7220616C6C20";

        private static string Hex(byte[] bytes)
        {
            // BitConverter writes "D8-0A-..."; dropping the dashes gives the contiguous uppercase
            // hex of the expected strings.
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        [Fact]
        public void TripleDesStagesMatchDesAndTheTwoAndThreeKeyVectorsAndDecryptBack()
        {
            byte[] dest;
            // An 8-byte key runs single DES, so the published DES vector checks one stage on its
            // own.
            Assert.True(RetailMacCipher.ComputeRetailMac(Bytes("0123456789ABCDEF"), Bytes("133457799BBCDFF1"), out dest));
            Assert.Equal("85E813540F0AB405", Hex(dest));
            Assert.True(RetailMacCipher.ComputeRetailMac(Bytes(Plain), Bytes(K1 + K2), out dest));
            Assert.Equal("D80A0D8B2BAE5E4E6A0094171ABCFC2775D2235A706E232C", Hex(dest));
            Assert.True(RetailMacCipher.ComputeRetailMac(Bytes(Plain), Bytes(K1 + K2 + K3), out dest));
            Assert.Equal("FBE62B683922941E0E05E3677C31FC264259965404D683DF", Hex(dest));
            byte[] back;
            // Decrypting with the same 24-byte key must give Plain back, which checks the stages
            // in reverse order.
            Assert.True(RetailMacCipher.DecryptWithTripleDes(dest, Bytes(K1 + K2 + K3), out back));
            Assert.Equal(Plain, Hex(back));
        }

        [Fact]
        public void TripleDesRefusesPartialBlocksAndOtherKeySizes()
        {
            byte[] dest;
            // 12 bytes is not a multiple of 8.
            Assert.False(RetailMacCipher.ComputeRetailMac(new byte[12], Bytes(K1 + K2), out dest));
            // A 10-byte key is none of 8, 16 or 24 bytes.
            Assert.False(RetailMacCipher.DecryptWithTripleDes(new byte[8], new byte[10], out dest));
            string text;
            Assert.False(RetailMacCipher.ComputeRetailMacText(Plain, "0123456789ABCDEFXX", out text));
            // On refusal the text is empty, not null.
            Assert.Equal(string.Empty, text);
        }

        [Fact]
        public void CbcMacChainsWholeBlocksUnderTripleDesAndIgnoresATrailingPart()
        {
            byte[] mac;
            Assert.True(RetailMacCipher.ComputeCbcMac(Bytes(Plain), Bytes(K1 + K2), out mac));
            Assert.Equal("93462A6DB9B4A4D1", Hex(mac));
            // The four extra bytes are short of a block and are dropped, so the MAC equals that of
            // the three whole blocks.
            Assert.True(RetailMacCipher.ComputeCbcMac(Bytes(Plain + "01020304"), Bytes(K1 + K2), out mac));
            Assert.Equal("93462A6DB9B4A4D1", Hex(mac));
        }

        [Fact]
        public void ABlockInHalvesIsTwoKeyTripleDes()
        {
            uint d0, d1, p0, p1;
            // The block and keys go in as big-endian 32-bit halves: the first 8 bytes of Plain,
            // then K1 and K2. The result equals the first 8 bytes of the two-key vector.
            RetailMacCipher.TripleDesEncryptBlock(0x4E6F7720, 0x69732074, 0x01234567, 0x89ABCDEF, 0xFEDCBA98, 0x76543210, out d0, out d1);
            Assert.Equal(0xD80A0D8Bu, d0);
            Assert.Equal(0x2BAE5E4Eu, d1);
            RetailMacCipher.TripleDesDecryptBlock(d0, d1, 0x01234567, 0x89ABCDEF, 0xFEDCBA98, 0x76543210, out p0, out p1);
            Assert.Equal(0x4E6F7720u, p0);
            Assert.Equal(0x69732074u, p1);
        }

        [Fact]
        public void CryptoHelperRunsDesAndTripleDesInEcbAndCbc()
        {
            Assert.Equal("D80A0D8B2BAE5E4E6A0094171ABCFC2775D2235A706E232C", Hex(CryptoHelper.TripleDesEncryptEcb(Bytes(Plain), Bytes(K1 + K2))));
            Assert.Equal(Plain, Hex(CryptoHelper.TripleDesDecryptEcb(Bytes("D80A0D8B2BAE5E4E6A0094171ABCFC2775D2235A706E232C"), Bytes(K1 + K2))));
            Assert.Equal("3FA40E8A984D48150B2E73F88DC5856A70A30640CC76DD8B", Hex(CryptoHelper.DesEncryptCbc(Bytes(Plain), Bytes(K1))));
            Assert.Equal(Plain, Hex(CryptoHelper.DesDecryptCbc(Bytes("3FA40E8A984D48150B2E73F88DC5856A70A30640CC76DD8B"), Bytes(K1))));
        }

        [Fact]
        public void CryptoHelperMacUsesTheIvAndSingleDesForASingleLengthKey()
        {
            byte[] iv = Bytes("1122334455667788");
            Assert.Equal("EFDBCD6FCBB7C167552FC153D922D791D2E00A10DE06B328", Hex(CryptoHelper.ComputeRetailMac(Bytes(Plain), Bytes(K1 + K2), iv)));
            // With K1 twice, EDE reduces to single DES under K1, which covers the single-length
            // path.
            Assert.Equal("19903E60669A729B1DA7CF6AB4BE7DB6FDBC2186E9A81D5F", Hex(CryptoHelper.ComputeRetailMac(Bytes(Plain), Bytes(K1 + K1), iv)));
        }

        [Fact]
        public void PaddingAddsAWholeBlockOfEightsToAlignedData()
        {
            // Plain is block-aligned, so a full block of 08 bytes is added. The first 24 output
            // bytes equal the DES CBC result above.
            Assert.Equal("3FA40E8A984D48150B2E73F88DC5856A70A30640CC76DD8B11B27D834A55577B", Hex(CryptoHelper.PadAndEncrypt(Bytes(Plain), Bytes(K1))));
            // The 8 bytes followed by their complement: 01 gives FE, 08 gives F7.
            Assert.Equal("0102030405060708FEFDFCFBFAF9F8F7", Hex(CryptoHelper.BuildDefaultKey(Bytes("0102030405060708"))));
        }

        [Fact]
        public void CmacOverWholeAesBlocksMatchesRfc4493()
        {
            const string key = "2B7E151628AED2A6ABF7158809CF4F3C";
            Assert.Equal("070A16B46B4D4144F79BDD9DD04A287C", TlvCodec2.ComputeCmac("6BC1BEE22E409F96E93D7E117393172A", key));
            Assert.Equal("51F0BEBF7E3B9D92FC49741779363CFE", TlvCodec2.ComputeCmac("6BC1BEE22E409F96E93D7E117393172AAE2D8A571E03AC9C9EB76FAC45AF8E5130C81C46A35CE411E5FBC1191A0A52EFF69F2445DF4F9B17AD2B417BE66C3710", key));
        }

        [Fact]
        public void FrameCheckIsTheXorOfTheBytesAndCardDataCheckIs85LessTheirSum()
        {
            // 01 ^ 02 ^ 04 ^ 08 = 0F.
            Assert.Equal(0x0F, Checksum2.Compute(new byte[] { 0x01, 0x02, 0x04, 0x08 }));
            Assert.Equal(0x00, Checksum2.ComputeLrc(new byte[] { 0xA5, 0xA5 }));
            Assert.Equal("0F", Checksum.Compute("01020408"));
            // 85 is 0x55, and 0x55 - (0x50 + 0x05) = 0. Below, 0x55 - 0x30 = 0x25.
            Assert.Equal(0x00, Checksum3.Compute(new byte[] { 0x50, 0x05 }));
            Assert.Equal(0x25, Checksum3.Compute(new byte[] { 0x10, 0x20 }));
            // 85 - 510 = -425, and wrapped to one byte that is 87.
            Assert.Equal(87, ChecksumCalculator.Compute(new byte[] { 0xFF, 0xFF }));
        }
    }
}
