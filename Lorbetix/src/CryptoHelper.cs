/// <summary>
/// Provides DES and triple-DES encryption and decryption for byte arrays and hex strings, along
/// with key building and padding. The hex entry points decode their inputs through
/// MessageCodec.HexToBytes, either directly or via ParseHex, call the byte-array routine, and turn
/// the result back into hex. In DesEncryptCbc and DesDecryptCbc, an 8-byte key runs single DES; any
/// other length is widened to 24 bytes by ExpandKey and runs triple DES. Every cipher set up here
/// uses no padding, so data must already be a whole number of 8-byte blocks unless it goes through
/// PadAndEncrypt, which pads it first.
/// </summary>
internal static class CryptoHelper
{
    /// <summary>
    /// Builds a 16-byte key that starts from a run of fixed bytes. A null seed throws at the Length
    /// check.
    /// </summary>
    internal static byte[] BuildDefaultKey(byte[] seed)
    {
        byte[] key = new byte[16];
        key[0] = 0x01;
        key[1] = 0x02;
        key[2] = 0x03;
        key[3] = 0x04;
        key[4] = 0x05;
        key[5] = 0x06;
        key[6] = 0x07;
        key[7] = 0x08;
        key[8] = 0x09;
        key[9] = 0x0A;
        key[10] = 0x0B;
        key[11] = 0x0C;
        key[12] = 0x0D;
        key[13] = 0x0E;
        key[14] = 0x0F;
        key[15] = 0x10;
        // Only an 8-byte seed changes the key. Its bytes fill the first half and their complements
        // (XOR 0xFF) fill the second, so seed 1122334455667788 gives
        // 1122334455667788EEDDCCBBAA998877. Any other seed length returns the fixed bytes
        // unchanged.
        if (seed.Length == 8)
        {
            for (int i = 0; i < 8; i++)
            {
                key[i] = seed[i];
                key[i + 8] = (byte)(seed[i] ^ 255);
            }
        }
        return key;
    }

    /// <summary>
    /// Hex form of BuildDefaultKey: a seed that decodes to anything other than 8 bytes yields the
    /// fixed bytes in hex.
    /// </summary>
    internal static string DeriveKeyHex(string seedHex)
    {
        return MessageCodec.BytesToHex(BuildDefaultKey(MessageCodec.HexToBytes(seedHex)));
    }

    /// <summary>
    /// Widens a key to the 24-byte form handed to TripleDES. An 8-byte K becomes K K K, a 16-byte
    /// K1 K2 becomes K1 K2 K1, and 24 bytes are copied unchanged.
    /// </summary>
    private static byte[] ExpandKey(byte[] key)
    {
        byte[] expanded = new byte[24];
        if (key.Length == 8)
        {
            System.Array.Copy(key, 0, expanded, 0, 8);
            System.Array.Copy(key, 0, expanded, 8, 8);
            System.Array.Copy(key, 0, expanded, 16, 8);
        }
        else if (key.Length == 16)
        {
            System.Array.Copy(key, expanded, 16);
            System.Array.Copy(key, 0, expanded, 16, 8);
        }
        else if (key.Length == 24)
        {
            System.Array.Copy(key, expanded, 16);
            System.Array.Copy(key, 16, expanded, 16, 8);
        }
        return expanded;
    }

    /// <summary>
    /// Pads with PadAndEncrypt and returns the whole CBC ciphertext in hex, not just its last
    /// block. It converts both ways with MessageCodec rather than with ParseHex and BitConverter.
    /// </summary>
    internal static string ComputeMacHex(string dataHex, string keyHex)
    {
        return MessageCodec.BytesToHex(PadAndEncrypt(MessageCodec.HexToBytes(dataHex), MessageCodec.HexToBytes(keyHex)));
    }

    /// <summary>
    /// Always appends 1 to 8 bytes, each holding the pad count, then encrypts in CBC mode with a
    /// zero IV through DesEncryptCbc. Because the result is always a multiple of 8 bytes, the
    /// no-padding cipher accepts it.
    /// </summary>
    internal static byte[] PadAndEncrypt(byte[] data, byte[] key)
    {
        // A 13-byte input gets three 0x03 bytes (16 in total). A 16-byte input gets a full extra
        // block of eight 0x08 bytes (24 in total). An empty input becomes one block of 0x08 bytes.
        int padLength = 8 - data.Length % 8;
        int paddedLength = data.Length + padLength;
        byte[] padded = new byte[paddedLength];
        System.Array.Copy(data, 0, padded, 0, data.Length);
        for (int i = 0; i < padLength; i++)
        {
            padded[paddedLength - 1 - i] = (byte)padLength;
        }
        return DesEncryptCbc(padded, key);
    }

    /// <summary>
    /// Hex-in, hex-out wrapper over TripleDesEncryptEcb; the data text must decode to a multiple of
    /// 8 bytes.
    /// </summary>
    internal static string TripleDesEncryptHex(string dataHex, string keyHex)
    {
        byte[] data = ParseHex(dataHex);
        byte[] key = ParseHex(keyHex);
        return System.BitConverter.ToString(TripleDesEncryptEcb(data, key)).Replace(StringTable.fns(-1170978182), string.Empty);
    }

    /// <summary>
    /// Encrypts each 8-byte block on its own (ECB) under the ExpandKey form of the key, so even an
    /// 8-byte key runs as triple DES here. The IV is set, but ECB does not use it.
    /// </summary>
    internal static byte[] TripleDesEncryptEcb(byte[] data, byte[] key)
    {
        System.Security.Cryptography.TripleDES tripleDes = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
        tripleDes.IV = new byte[8];
        tripleDes.Padding = System.Security.Cryptography.PaddingMode.None;
        tripleDes.Mode = System.Security.Cryptography.CipherMode.ECB;
        tripleDes.Key = ExpandKey(key);
        return tripleDes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
    }

    /// <summary>
    /// Inverse of TripleDesEncryptEcb with the same key expansion and no padding removal, so the
    /// output is as long as the input.
    /// </summary>
    internal static byte[] TripleDesDecryptEcb(byte[] data, byte[] key)
    {
        System.Security.Cryptography.TripleDES tripleDes = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
        tripleDes.IV = new byte[8];
        tripleDes.Padding = System.Security.Cryptography.PaddingMode.None;
        tripleDes.Mode = System.Security.Cryptography.CipherMode.ECB;
        tripleDes.Key = ExpandKey(key);
        return tripleDes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
    }

    internal static string TripleDesDecryptHex(string dataHex, string keyHex)
    {
        byte[] data = ParseHex(dataHex);
        byte[] key = ParseHex(keyHex);
        return System.BitConverter.ToString(TripleDesDecryptEcb(data, key)).Replace(StringTable.fns(-1170978182), string.Empty);
    }

    /// <summary>
    /// Hex wrapper over DesEncryptCbc, so the key length still picks single or triple DES.
    /// </summary>
    internal static string DesEncryptCbcHex(string dataHex, string keyHex)
    {
        byte[] data = ParseHex(dataHex);
        byte[] key = ParseHex(keyHex);
        return System.BitConverter.ToString(DesEncryptCbc(data, key)).Replace(StringTable.fns(-1170978182), string.Empty);
    }

    /// <summary>
    /// Picks the cipher by key length: exactly 8 bytes runs single DES, and any other length is
    /// expanded by ExpandKey and runs triple DES. Both paths use CBC with a zero IV, so equal input
    /// under the same key always gives equal output.
    /// </summary>
    internal static byte[] DesEncryptCbc(byte[] data, byte[] key)
    {
        System.Security.Cryptography.DES des;
        if (key.Length == 8)
        {
            des = new System.Security.Cryptography.DESCryptoServiceProvider();
            des.IV = new byte[8];
            des.Padding = System.Security.Cryptography.PaddingMode.None;
            des.Mode = System.Security.Cryptography.CipherMode.CBC;
            des.Key = key;
            return des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
        }
        System.Security.Cryptography.TripleDES tripleDes = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
        tripleDes.IV = new byte[8];
        tripleDes.Padding = System.Security.Cryptography.PaddingMode.None;
        tripleDes.Mode = System.Security.Cryptography.CipherMode.CBC;
        tripleDes.Key = ExpandKey(key);
        return tripleDes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
    }

    /// <summary>
    /// Encrypts data in CBC mode under key, using the first 8 bytes of iv (an iv shorter than 8
    /// bytes makes Array.Copy throw), and returns the whole ciphertext.
    /// </summary>
    internal static byte[] ComputeRetailMac(byte[] data, byte[] key, byte[] iv)
    {
        int i;
        byte[] expandedKey;
        System.Security.Cryptography.TripleDES tripleDes = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
        bool singleLengthKey;
        byte[] ivBlock = new byte[8];
        System.Array.Copy(iv, ivBlock, 8);
        tripleDes.IV = ivBlock;
        tripleDes.Padding = System.Security.Cryptography.PaddingMode.None;
        tripleDes.Mode = System.Security.Cryptography.CipherMode.CBC;
        expandedKey = ExpandKey(key);
        singleLengthKey = true;
        // Checks whether the three 8-byte thirds of the expanded key are equal, as they are for
        // any 8-byte key or for a 16-byte key whose halves match. Triple DES with K K K equals
        // single DES, so that case goes to SingleDesCrypto.EncryptCbc with the original key and
        // iv.
        for (i = 0; i < 8; i++)
        {
            if (expandedKey[i] != expandedKey[i + 8] || expandedKey[i] != expandedKey[i + 16] || expandedKey[i + 8] != expandedKey[i + 16])
            {
                singleLengthKey = false;
                break;
            }
        }
        if (singleLengthKey)
        {
            return SingleDesCrypto.EncryptCbc(data, key, iv);
        }
        tripleDes.Key = expandedKey;
        return tripleDes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
    }

    /// <summary>
    /// Mirror of DesEncryptCbc, with the same key-length choice, zero IV and no padding. Pad bytes
    /// added by PadAndEncrypt therefore stay in the output for the caller to strip.
    /// </summary>
    internal static byte[] DesDecryptCbc(byte[] data, byte[] key)
    {
        System.Security.Cryptography.DES des;
        if (key.Length == 8)
        {
            des = new System.Security.Cryptography.DESCryptoServiceProvider();
            des.IV = new byte[8];
            des.Padding = System.Security.Cryptography.PaddingMode.None;
            des.Mode = System.Security.Cryptography.CipherMode.CBC;
            des.Key = key;
            return des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
        }
        System.Security.Cryptography.TripleDES tripleDes = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
        tripleDes.IV = new byte[8];
        tripleDes.Padding = System.Security.Cryptography.PaddingMode.None;
        tripleDes.Mode = System.Security.Cryptography.CipherMode.CBC;
        tripleDes.Key = ExpandKey(key);
        return tripleDes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
    }

    /// <summary>
    /// Hex wrapper over DesDecryptCbc; the data text must decode to whole 8-byte blocks.
    /// </summary>
    internal static string DesDecryptCbcHex(string dataHex, string keyHex)
    {
        byte[] data = ParseHex(dataHex);
        byte[] key = ParseHex(keyHex);
        return System.BitConverter.ToString(DesDecryptCbc(data, key)).Replace(StringTable.fns(-1170978182), string.Empty);
    }

    /// <summary>
    /// The single place where the wrappers in this class decode hex text, by delegating to
    /// MessageCodec.HexToBytes.
    /// </summary>
    private static byte[] ParseHex(string hex)
    {
        return MessageCodec.HexToBytes(hex);
    }
}
