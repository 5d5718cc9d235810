/*
 * Wraps single DES in ECB mode with no padding, so each input must be whole 8-byte blocks and only
 * the first 8 key bytes count. The uint overloads pack two big-endian halves into one block with
 * Join, run the same Transform and unpack the result with Split. HexToBytes turns hex text into
 * byte arrays.
 */
using System;
using System.Security.Cryptography;

/// <summary>
/// The single-DES primitive RetailMacCipher builds its triple-DES stages on: ECB over whole 8-byte
/// blocks, on byte arrays or on one block given as two big-endian 32-bit halves.
/// </summary>
internal static class TripleDesCore
{
    internal static void Encrypt(byte[] data, byte[] key, out byte[] dest)
    {
        dest = Transform(data, key, true);
    }

    internal static void Decrypt(byte[] data, byte[] key, out byte[] dest)
    {
        dest = Transform(data, key, false);
    }

    internal static void Encrypt(uint data0, uint data1, uint key0, uint key1, out uint dest0, out uint dest1)
    {
        Split(Transform(Join(data0, data1), Join(key0, key1), true), out dest0, out dest1);
    }

    internal static void Decrypt(uint data0, uint data1, uint key0, uint key1, out uint dest0, out uint dest1)
    {
        Split(Transform(Join(data0, data1), Join(key0, key1), false), out dest0, out dest1);
    }

    /// <summary>
    /// Returns the number of bytes read, or 0 when the text is empty, of odd length or not hex.
    /// </summary>
    internal static int HexToBytes(string hex, out byte[] bytes)
    {
        // On every failure path bytes stays an empty array, not null, and a bad digit anywhere
        // discards the bytes already parsed.
        bytes = new byte[0];
        if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0)
        {
            return 0;
        }
        byte[] result = new byte[hex.Length / 2];
        for (int i = 0; i < result.Length; i++)
        {
            if (!Uri.IsHexDigit(hex[i * 2]) || !Uri.IsHexDigit(hex[i * 2 + 1]))
            {
                return 0;
            }
            result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
        }
        bytes = result;
        return result.Length;
    }

    private static byte[] Transform(byte[] data, byte[] key, bool encrypt)
    {
        using (DES des = DES.Create())
        {
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.None;
            // Only the first 8 key bytes are copied: longer keys lose the rest, and a key shorter
            // than 8 bytes makes Array.Copy throw.
            byte[] singleKey = new byte[8];
            Array.Copy(key, singleKey, 8);
            ICryptoTransform transform = encrypt ? des.CreateEncryptor(singleKey, new byte[8]) : des.CreateDecryptor(singleKey, new byte[8]);
            // With PaddingMode.None, data whose length is not a multiple of 8 makes the transform
            // throw.
            return transform.TransformFinalBlock(data, 0, data.Length);
        }
    }

    private static byte[] Join(uint high, uint low)
    {
        byte[] block = new byte[8];
        for (int i = 0; i < 4; i++)
        {
            // Example: high 0x01020304 fills block[0..3] with 01 02 03 04, most significant byte
            // first.
            block[i] = (byte)(high >> (24 - 8 * i));
            block[i + 4] = (byte)(low >> (24 - 8 * i));
        }
        return block;
    }

    private static void Split(byte[] block, out uint high, out uint low)
    {
        // Reverses Join, so splitting Join(a, b) gives back a and b.
        high = (uint)(block[0] << 24 | block[1] << 16 | block[2] << 8 | block[3]);
        low = (uint)(block[4] << 24 | block[5] << 16 | block[6] << 8 | block[7]);
    }
}
