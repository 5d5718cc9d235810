using System;
using System.Text;
using System.Drawing.Imaging;

using NAudio;
using NAudio.Wave;

using Lorbetix.BBDevice.ClassicDesktop;
using JALDAZO;

using emvswipeapi_pcwd;

//
// Internal
//

internal static class RetailMacCipher
{
    // Triple-DES encryption.
    // source  - Data to be encrypted (length must be a multiple of 8 bytes).
    // key     - 8-, 16-, or 24-byte key.
    // dest    - Receives the encrypted data.
    // Returns true if success, false if failure.
    
    // kTDES_8BYTE_KEY  = 8
    // kTDES_16BYTE_KEY = 16
    // kTDES_24BYTE_KEY = 24
    
    private const int kTDES_8BYTE_KEY  = 8;
    private const int kTDES_16BYTE_KEY = 16;
    private const int kTDES_24BYTE_KEY = 24;
    
    /// <summary>
    /// Runs triple-DES as encrypt with key1, decrypt with key2, then encrypt with key3. dest is
    /// sized to source before the checks so it is assigned even when false is returned.
    /// </summary>
    internal static bool ComputeRetailMac(byte[] source, byte[] key, out byte[] dest)
    {
        dest = new byte[source.Length];
        
        // Verify the source length is a multiple of 8-bytes and that the key length is 8, 16, or 24.
        if ((source.Length == 0) || (source.Length % 8 != 0)) return false;
        if ((key.Length != kTDES_8BYTE_KEY) && (key.Length != kTDES_16BYTE_KEY) && (key.Length != kTDES_24BYTE_KEY)) return false;

        byte[] key1 = new byte[8];
        byte[] key2 = new byte[8];
        byte[] key3 = new byte[8];

        //Split the key into three single DES keys.
        Array.Copy(key, key1, 8);
        
        // An 8-byte key is reused for all three stages, so the three stages reduce to single DES
        // with that key.
        if (key.Length == 8) Array.Copy(key, key2, 8); else Array.Copy(key, 8, key2, 0, 8);
        
        // A 16-byte key K1||K2 gives the stages K1, K2, K1. Only a 24-byte key supplies a distinct
        // third key.
        if (key.Length == 24) Array.Copy(key, 16, key3, 0, 8); else Array.Copy(key, key3, 8);
        
        //Encrypt the data.
        byte[] sourceDest;
        TripleDesCore.Encrypt(source, key1, out sourceDest);
        
        byte[] destSource;
        TripleDesCore.Decrypt(sourceDest, key2, out destSource);
        
        TripleDesCore.Encrypt(destSource, key3, out dest);
        
        return true;
    }
    
    /// <summary>
    /// Hex-text wrapper for ComputeRetailMac. source and key_ are hex strings, and dest receives
    /// the result one formatted byte at a time. On any failure dest stays empty and false is
    /// returned.
    /// </summary>
    internal static bool ComputeRetailMacText(string source, string key_, out string dest)
    {
        dest = String.Empty;
        
        int size;
        
        // Check source length to be a multiple of 8-bytes length.
        byte[] source_;
        
        size = TripleDesCore.HexToBytes(source, out source_);
       
        // A size of 0 rejects empty or unparseable text before any key handling. A 12-byte input
        // also fails here because it is not a multiple of 8.
        if ((size == 0) || (size % 8 != 0)) return false;
        
        // Check key length to be 8, 16, or 24 bytes.
        byte[] key;
        
        size = TripleDesCore.HexToBytes(key_, out key);
        
        switch (size)
        {
            case kTDES_8BYTE_KEY:
            case kTDES_16BYTE_KEY:
            case kTDES_24BYTE_KEY:
                break;
            default:
                return false;
        }
        
        // Get the encrypted data.
        byte[] dest_;
        
        // The byte-level method checks again, so a failure there still leaves dest empty.
        if (!ComputeRetailMac(source_, key, out dest_)) return false;
        
        foreach (byte b in dest_)
        {
            // The output is built by string concatenation, one formatted piece per byte.
            dest += b.ToString(StringTable.GetString(-1170977949));
        }
        
        return true;
    }


    /// <summary>
    /// One 64-bit block is passed as two 32-bit halves. key0/key1 form the first DES key and
    /// key2/key3 the second. The first key is used for both encrypt stages, so this is two-key
    /// triple-DES.
    /// </summary>
    internal static bool TripleDesEncryptBlock(UInt32 source0, UInt32 source1, UInt32 key0, UInt32 key1, UInt32 key2, UInt32 key3, out UInt32 dest0, out UInt32 dest1)
    {
        UInt32 sourceDest0;
        UInt32 sourceDest1;
        
        TripleDesCore.Encrypt(source0, source1, key0, key1, out sourceDest0, out sourceDest1);
        
        UInt32 destSource0;
        UInt32 destSource1;
        
        TripleDesCore.Decrypt(sourceDest0, sourceDest1, key2, key3, out destSource0, out destSource1);
        
        TripleDesCore.Encrypt(destSource0, destSource1, key0, key1, out dest0, out dest1);
        
        return true;
    }
    
    //
    // Triple-DES CBC MAC calculation.
    //
    // source    - Data for MAC calculation (length must be multiple of 8-byte blocks).
    // key       - 8-, 16-, or 24-byte key.
    // dest      - Receives the 8-byte MAC.
    
    internal static bool ComputeCbcMac(byte[] source, byte[] key, out byte[] dest)
    {
        // iv starts as eight zero bytes and carries the running MAC from block to block.
        byte[] iv   = new byte[8];
        byte[] blok = new byte[8];
        
        // Clear starting value.
        Array.Clear(iv, 0, 8);
        
        // Protect against invalid message lengths.
        int numBytes = source.Length / 8;
        
        // Only whole 8-byte blocks are processed, and trailing bytes are ignored. For a 20-byte
        // source, bytes 16 to 19 do not affect the MAC. With an empty source the loop never runs
        // and the result is eight zero bytes.
        for (int blockIdx = 0; blockIdx < numBytes; blockIdx++)
        {
            // Copy block to storage.
            Array.Copy(source, blockIdx * 8, blok, 0, 8);
            
            for (int i = 0; i < 8; i++)
            {
                // Each block is XORed with the previous result before it is encrypted, which
                // chains every earlier block into the MAC.
                blok[i] ^= iv[i];
            }
            
            // The return value is not checked, and a rejected key leaves iv as eight zeros.
            // ComputeCbcMac itself always returns true.
            ComputeRetailMac(blok, key, out iv);
        }
        
        dest = new byte[8];
        
        Array.Copy(iv, dest, 8);
        
        return true;
    }

    /// <summary>
    /// The exact inverse of ComputeRetailMac: decrypt with key3, encrypt with key2, then decrypt
    /// with key1, using the same key split rules.
    /// </summary>
    internal static bool DecryptWithTripleDes(byte[] source, byte[] key, out byte[] dest)
    {
        dest = new byte[source.Length];
        
        // Verify the source length is a multiple of 8-bytes and that the key length is 8, 16, or 24.
        if ((source.Length == 0) || (source.Length % 8 != 0)) return false;
        if ((key.Length != 8) && (key.Length != 16) && (key.Length != 24)) return false;

        byte[] key1 = new byte[8];
        byte[] key2 = new byte[8];
        byte[] key3 = new byte[8];

        // Split the key into three single DES keys.
        Array.Copy(key, key1, 8);
        
        if (key.Length == 8) Array.Copy(key, key2, 8); else Array.Copy(key, 8, key2, 0, 8);
        
        if (key.Length == 24) Array.Copy(key, 16, key3, 0, 8); else Array.Copy(key, key3, 8);

        // Decrypt the data.
        byte[] sourceDest;
        TripleDesCore.Decrypt(source, key3, out sourceDest);
        
        byte[] destSource;
        TripleDesCore.Encrypt(sourceDest, key2, out destSource);
        
        TripleDesCore.Decrypt(destSource, key1, out dest);
        
        return true;
    }
    
    /// <summary>
    /// Hex-text wrapper for DecryptWithTripleDes with the same length rules. dest stays empty
    /// whenever false is returned.
    /// </summary>
    internal static bool DecryptWithTripleDesText(string source, string key_, out string dest)
    {
        dest = string.Empty;
        
        int size;
        
        // Check source length to be a multiple of 8-bytes length.
        byte[] source_;
        
        size = TripleDesCore.HexToBytes(source, out source_);
       
        if ((size == 0) || (size % 8 != 0)) return false;
        
        // Check key length to be 8, 16, or 24 bytes.
        byte[] key;
        
        size = TripleDesCore.HexToBytes(key_, out key);
        
        switch (size)
        {
            case kTDES_8BYTE_KEY:
            case kTDES_16BYTE_KEY:
            case kTDES_24BYTE_KEY:
                break;
            default:
                return false;
        }
        
        // Get the decrypted data.
        byte[] dest_;
        
        if (!DecryptWithTripleDes(source_, key, out dest_)) return false;
        
        foreach (byte b in dest_)
        {
            dest += b.ToString(StringTable.GetString(-1170977949));
        }
        
        return true;
    }
    
    
    /// <summary>
    /// Inverse of TripleDesEncryptBlock, with the same key halves and the stages reversed.
    /// </summary>
    internal static bool TripleDesDecryptBlock(UInt32 source0, UInt32 source1, UInt32 key0, UInt32 key1, UInt32 key2, UInt32 key3, out UInt32 dest0, out UInt32 dest1)
    {
        UInt32 sourceDest0;
        UInt32 sourceDest1;
        
        TripleDesCore.Decrypt(source0, source1, key0, key1, out sourceDest0, out sourceDest1);
        
        UInt32 destSource0;
        UInt32 destSource1;
        
        TripleDesCore.Encrypt(sourceDest0, sourceDest1, key2, key3, out destSource0, out destSource1);
        
        TripleDesCore.Decrypt(destSource0, destSource1, key0, key1, out dest0, out dest1);
        
        return true;
    }
}
