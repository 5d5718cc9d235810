using System.Security.Cryptography;

/// <summary>
/// AES for TlvCodec2's key blocks and CMAC: AesEncryptEcb encrypts in ECB (the raw block step CMAC
/// needs), AesEncryptCbcHex in CBC with a zero IV. Input that is not whole 16-byte blocks is filled with zero bytes.
/// The string forms take and give hex.
/// </summary>
internal static class CryptoUtil
{
    internal static byte[] AesEncryptEcb(byte[] data, byte[] key)
    {
        return Encrypt(data, key, CipherMode.ECB);
    }

    internal static string AesEncryptEcbHex(string data, string key)
    {
        return TlvCodec2.BytesToHex(Encrypt(TlvCodec2.HexStringToBytes(data), TlvCodec2.HexStringToBytes(key), CipherMode.ECB));
    }

    internal static string AesEncryptCbcHex(string data, string key)
    {
        return TlvCodec2.BytesToHex(Encrypt(TlvCodec2.HexStringToBytes(data), TlvCodec2.HexStringToBytes(key), CipherMode.CBC));
    }

    private static byte[] Encrypt(byte[] data, byte[] key, CipherMode mode)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Mode = mode;
            aes.Padding = PaddingMode.Zeros;
            return aes.CreateEncryptor(key, new byte[16]).TransformFinalBlock(data, 0, data.Length);
        }
    }
}
