using System;
using System.Security.Cryptography;

/// <summary>
/// Single-DES CBC encryption with a caller's IV, no padding. CryptoHelper.ComputeRetailMac uses
/// it when all three parts of the key are the same; the first 8 key bytes are the DES key.
/// </summary>
internal static class SingleDesCrypto
{
    internal static byte[] EncryptCbc(byte[] data, byte[] key, byte[] iv)
    {
        using (DES des = DES.Create())
        {
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.None;
            byte[] singleKey = new byte[8];
            byte[] ivBlock = new byte[8];
            Array.Copy(key, singleKey, 8);
            Array.Copy(iv, ivBlock, 8);
            return des.CreateEncryptor(singleKey, ivBlock).TransformFinalBlock(data, 0, data.Length);
        }
    }
}
