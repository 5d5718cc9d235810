/// <summary>
/// Turns one packet byte array into string fields at construction, choosing the layout from the
/// first byte: 0x16, 0x36, 0x46, 0x55 and 0x64 use fixed offsets, 0x54 a bitmap of present fields,
/// 0x60 a field mask over a decrypted, checksummed body, and 0x61 a key-value list. Bytes become
/// text mostly through ByteConverter.BytesToHex, and masked PANs are rebuilt as prefix, padding and
/// suffix. A first byte matching no layout leaves every field empty. ToDictionary then exposes the
/// fields under StringTable keys and passes a summary text to CommandHelper.Reset.
/// </summary>
internal sealed class PacketDecoder
{
    /// <summary>
    /// Every field starts as an empty string, so any field the chosen branch does not set comes out
    /// of ToDictionary as empty text.
    /// </summary>
    private string formatId = string.Empty;
    private string maskedPan = string.Empty;
    /// <summary>
    /// Clear PAN, filled only by formats 0x46, 0x55 and 0x60 (mask bit 0x40); the other formats
    /// give only maskedPan.
    /// </summary>
    private string pan = string.Empty;
    private string expiryDate = string.Empty;
    private string cardholderName = string.Empty;
    private string ksn = string.Empty;
    private string serviceCode = string.Empty;
    /// <summary>
    /// Track lengths are kept as decimal text of the length byte, e.g. a byte 0x25 becomes "37".
    /// </summary>
    private string track1Length = string.Empty;
    private string track2Length = string.Empty;
    private string track3Length = string.Empty;
    /// <summary>
    /// encTracks holds one combined track block (formats 0x16 and 0x36); the per-track fields hold
    /// separate blocks in the other formats.
    /// </summary>
    private string encTracks = string.Empty;
    private string encTrack1 = string.Empty;
    private string encTrack2 = string.Empty;
    private string encTrack3 = string.Empty;
    /// <summary>
    /// Name text before trimming, set only by format 0x16.
    /// </summary>
    private string rawCardholderName = string.Empty;
    /// <summary>
    /// These settings fields are filled only from the decrypted settings word of format 0x60.
    /// </summary>
    private string encryptionMode = string.Empty;
    private string keyScheme = string.Empty;
    private string keyVariant = string.Empty;
    private string cipherMode = string.Empty;
    private string paddingMode = string.Empty;
    private string trackFlag = string.Empty;
    private string packetVersion = string.Empty;
    private string additionalData = string.Empty;
    private string randomNumber = string.Empty;
    /// <summary>
    /// Second 16-byte KSN, set only by format 0x55.
    /// </summary>
    private string dataKsn = string.Empty;
    /// <summary>
    /// All parsing happens here. Every branch reads at fixed or computed offsets without checking
    /// data.Length first, so a packet shorter than its layout makes Array.Copy throw
    /// ArgumentException, and an empty array fails on data[0]. pVar is used only to report a failed
    /// checksum in format 0x60.
    /// </summary>
    internal PacketDecoder (byte[] data, DeviceSession2 pVar)
    {
        byte[] bytes;
        if (data[0] == 0x16)
        {
            // Format 0x16 stores its id as decimal text of the byte, "22", while the other formats
            // go through ByteToHex.
            this.formatId = string.Concat ((object)(data [0] & 255));
            // Byte 1 is the full PAN length in characters, used only to size the padded middle of
            // the masked PAN.
            int length = data [1] & 255;
            var prefixBytes = new byte[2];
            System.Array.Copy ((System.Array)data, 2, (System.Array)prefixBytes, 0, prefixBytes.Length);
            var prefix = ByteConverter.BytesToHex (prefixBytes);
            var suffixBytes = new byte[2];
            System.Array.Copy ((System.Array)data, 4, (System.Array)suffixBytes, 0, suffixBytes.Length);
            string numberText = ByteConverter.BytesToHex(suffixBytes);
            this.maskedPan = prefix;
            // Adds one StringTable entry per hidden character: count = length − prefix text length
            // − suffix text length; e.g. length 16 with 4-character prefix and suffix texts adds 8
            // entries, and a length at or below their sum adds none.
            for (int j = 0; j < (length - prefix.Length) - numberText.Length; j++) {
                this.maskedPan += StringTable.fns(-1170970625);
            }
            this.maskedPan += numberText;
            byte[] expiryBytes = new byte[2];
            System.Array.Copy((System.Array)data, 6, (System.Array)expiryBytes, 0, expiryBytes.Length);
            this.expiryDate = ByteConverter.BytesToHex(expiryBytes);
            // The name takes bytes 8–33, the KSN 34–43 and the track block 44–107, so this layout
            // needs at least 108 bytes.
            byte[] destinationArray = new byte[26];
            System.Array.Copy((System.Array)data, 8, (System.Array)destinationArray, 0, destinationArray.Length);
            this.rawCardholderName = ByteConverter.BytesToText(destinationArray);
            // The name is cut at the first occurrence of a StringTable entry; without one the
            // whole 26-byte text is kept.
            int index = this.rawCardholderName.IndexOf(StringTable.fns(-1170977926));
            if (index > -1) {
                this.cardholderName = this.rawCardholderName.Substring(0, index);
            }
            else {
                this.cardholderName = this.rawCardholderName;
            }
            byte[] byteData = new byte[10];
            System.Array.Copy((System.Array)data, 34, (System.Array)byteData, 0, byteData.Length);
            this.ksn = ByteConverter.BytesToHex(byteData);
            byte[] trackBytes = new byte[0x40];
            System.Array.Copy((System.Array)data, 0x2c, (System.Array)trackBytes, 0, trackBytes.Length);
            this.encTracks = ByteConverter.BytesToHex(trackBytes);
            return;
        }
        if (data[0] == 0x54) {
            this.formatId = ByteConverter.ByteToHex(data[0]) ?? string.Empty;
            // Byte 2 is a presence bitmap and byte 1 is not read. Fields follow from offset 3 in
            // bit order 0x80 down to 0x01, each present field advancing offset by its size, so a
            // cleared bit moves every later field forward; e.g. flags 0x50 puts the expiry at 3–4
            // and the KSN at 5–14.
            byte flags = data[2];
            int offset = 3;
            if ((flags & 128) != 0) {
                // The PAN entry is one length byte, 3 prefix bytes and 2 suffix bytes, 6 bytes in
                // all.
                int panLength = data[offset] & 255;
                offset++;
                byte[] panBytes = new byte[3];
                System.Array.Copy((System.Array)data, offset, (System.Array)panBytes, 0, panBytes.Length);
                string panPrefix = ByteConverter.BytesToHex(panBytes);
                offset += panBytes.Length;
                panBytes = new byte[2];
                System.Array.Copy((System.Array)data, offset, (System.Array)panBytes, 0, panBytes.Length);
                string panSuffix = ByteConverter.BytesToHex(panBytes);
                offset += panBytes.Length;
                this.maskedPan = panPrefix;
                for (int k = 0; k < (panLength - panPrefix.Length) - panSuffix.Length; k++) {
                    this.maskedPan += StringTable.fns(-1170970625);
                }
                this.maskedPan += panSuffix;
            }
            if ((flags & 64) != 0) {
                bytes = new byte[2];
                System.Array.Copy((System.Array)data, offset, (System.Array)bytes, 0, bytes.Length);
                this.expiryDate = ByteConverter.BytesToHex(bytes);
                offset += bytes.Length;
            }
            if ((flags & 32) != 0) {
                bytes = new byte[26];
                System.Array.Copy((System.Array)data, offset, (System.Array)bytes, 0, bytes.Length);
                this.cardholderName = ByteConverter.BytesToText(bytes);
                offset += bytes.Length;
            }
            if ((flags & 16) != 0) {
                bytes = new byte[10];
                System.Array.Copy((System.Array)data, offset, (System.Array)bytes, 0, bytes.Length);
                this.ksn = ByteConverter.BytesToHex(bytes);
                offset += bytes.Length;
            }
            if ((flags & 8) != 0) {
                bytes = new byte[2];
                System.Array.Copy((System.Array)data, offset, (System.Array)bytes, 0, bytes.Length);
                // Substring(1) drops the first character of the hex text, e.g. "0201" becomes
                // "201".
                this.serviceCode = ByteConverter.BytesToHex(bytes).Substring(1);
                offset += bytes.Length;
            }
            if ((flags & 4) != 0) {
                // Track blocks are 64, 24 and 56 bytes; with all eight bits set the packet spans 3
                // + 6 + 2 + 26 + 10 + 2 + 64 + 24 + 56 = 193 bytes.
                bytes = new byte[0x40];
                System.Array.Copy((System.Array)data, offset, (System.Array)bytes, 0, bytes.Length);
                this.encTrack1 = ByteConverter.BytesToHex(bytes);
                offset += bytes.Length;
            }
            if ((flags & 2) != 0) {
                bytes = new byte[0x18];
                System.Array.Copy((System.Array)data, offset, (System.Array)bytes, 0, bytes.Length);
                this.encTrack2 = ByteConverter.BytesToHex(bytes);
                offset += bytes.Length;
            }
            if ((flags & 1) != 0) {
                bytes = new byte[0x38];
                System.Array.Copy((System.Array)data, offset, (System.Array)bytes, 0, bytes.Length);
                this.encTrack3 = ByteConverter.BytesToHex(bytes);
                offset += bytes.Length;
            }
        }
        else {
            if (data[0] == 0x36) {
                int i;
                this.formatId = ByteConverter.ByteToHex(data[0]) ?? string.Empty;
                // numberText is the PAN length byte; the masked PAN uses a 3-byte prefix at 2–4
                // and a 2-byte suffix at 5–6, so the padding count subtracts both texts' lengths
                // as in format 0x16.
                var numberText = data[1] & 255;
                var prefixBytes = new byte[3];
                System.Array.Copy((System.Array)data, 2, (System.Array)prefixBytes, 0, prefixBytes.Length);
                var prefix = ByteConverter.BytesToHex(prefixBytes);
                var suffixBytes = new byte[2];
                System.Array.Copy((System.Array)data, 5, (System.Array)suffixBytes, 0, suffixBytes.Length);
                var suffix = ByteConverter.BytesToHex(suffixBytes);
                this.maskedPan = prefix;
                for (i = 0; i < (numberText - prefix.Length) - suffix.Length; i++) {
                    this.maskedPan += StringTable.fns(-1170970625);
                }
                this.maskedPan += suffix;
                var array = new byte[2];
                System.Array.Copy((System.Array)data, 7, (System.Array)array, 0, array.Length);
                this.expiryDate = ByteConverter.BytesToHex(array);
                var nameBytes = new byte[26];
                System.Array.Copy((System.Array)data, 9, (System.Array)nameBytes, 0, nameBytes.Length);
                this.cardholderName = ByteConverter.BytesToText(nameBytes);
                var ksnBytes = new byte[10];
                System.Array.Copy((System.Array)data, 0x23, (System.Array)ksnBytes, 0, ksnBytes.Length);
                this.ksn = ByteConverter.BytesToHex(ksnBytes);
                // Length bytes 45 and 46 treat 0xFF as no track and give 0; i is reused from the
                // padding loop to hold the track 1 length.
                i = (data[0x2d] == 0xff) ? 0 : (data[0x2d] & 255);
                var track2Len = (data[0x2e] == 0xff) ? 0 : (data[0x2e] & 255);
                this.track1Length = string.Concat((object)i);
                this.track2Length = string.Concat((object)track2Len);
                // The 120-byte block spans 47–166, so this layout needs 167 bytes.
                var trackBytes = new byte[120];
                System.Array.Copy((System.Array)data, 0x2f, (System.Array)trackBytes, 0, trackBytes.Length);
                this.encTracks = ByteConverter.BytesToHex(trackBytes);
                return;
            }
            if (data[0] == 70)
            {
                this.formatId = ByteConverter.ByteToHex(data[0]) ?? string.Empty;
                // Format 0x46 (70) carries the clear PAN: the hex of 10 bytes cut to panLength
                // characters, so a panLength longer than that text makes Substring throw
                // ArgumentOutOfRangeException.
                var panLength = data[1] & 255;
                var panBytes = new byte[10];
                System.Array.Copy((System.Array)data, 2, (System.Array)panBytes, 0, panBytes.Length);
                this.pan = ByteConverter.BytesToHex(panBytes).Substring(0, panLength);
                var expiryBytes = new byte[2];
                System.Array.Copy((System.Array)data, 12, (System.Array)expiryBytes, 0, expiryBytes.Length);
                this.expiryDate = ByteConverter.BytesToHex(expiryBytes);
                var buffer = new byte[10];
                System.Array.Copy((System.Array)data, 14, (System.Array)buffer, 0, buffer.Length);
                this.ksn = ByteConverter.BytesToHex(buffer);
                // Both length bytes are kept as decimal text and reused below as raw numbers to
                // trim the track texts.
                string track2Len = string.Concat((object)(data[0x18] & 255));
                string track3Len = string.Concat((object)(data[0x19] & 255));
                this.track2Length = track2Len;
                this.track3Length = track3Len;
                var track2Bytes = new byte[40];
                System.Array.Copy((System.Array)data, 0x1a, (System.Array)track2Bytes, 0, track2Bytes.Length);
                // Track 2 is read as text, not hex, and cut to ((len + 1) / 2 + 1) * 2 characters
                // with integer division; e.g. len 37 gives (19 + 1) * 2 = 40, the whole 40-byte
                // block.
                this.encTrack2 = ByteConverter.BytesToText(track2Bytes).Substring(0, (((data[0x18] & 255) + 1) / 2 + 1) * 2);
                byte[] track3Bytes = new byte[108];
                System.Array.Copy((System.Array)data, 0x42, (System.Array)track3Bytes, 0, track3Bytes.Length);
                // Track 3 adds 2 instead of 1 before doubling: len 104 gives (52 + 2) * 2 = 108,
                // the full block.
                this.encTrack3 = ByteConverter.BytesToText(track3Bytes).Substring(0, (((data[0x19] & 255) + 1) / 2 + 2) * 2);
                byte[] destinationArray = new byte[8];
                System.Array.Copy((System.Array)data, 0xae, (System.Array)destinationArray, 0, destinationArray.Length);
                this.randomNumber = ByteConverter.BytesToHex(destinationArray);
                // The service code is read only when the packet runs past the 8-byte random number
                // at 174–181; Substring(0, 3) keeps the first three hex characters.
                if (data.Length > 0xb6) {
                    var serviceCodeBytes = new byte[2];
                    System.Array.Copy((System.Array)data, 0xb6, (System.Array)serviceCodeBytes, 0, serviceCodeBytes.Length);
                    this.serviceCode = ByteConverter.BytesToHex(serviceCodeBytes).Substring(0, 3);
                }
            }
            else {
                // Format 0x55 reads PAN and expiry like 0x46, then two 16-byte KSNs (dataKsn at
                // 14–29, ksn at 30–45), and keeps both track blocks as untrimmed hex.
                if (data[0] == 0x55) {
                    this.formatId = ByteConverter.ByteToHex(data[0]) ?? string.Empty;
                    var panLength = data[1] & 255;
                    var panBytes = new byte[10];
                    System.Array.Copy((System.Array)data, 2, (System.Array)panBytes, 0, panBytes.Length);
                    this.pan = ByteConverter.BytesToHex(panBytes).Substring(0, panLength);
                    var expiryBytes = new byte[2];
                    System.Array.Copy((System.Array)data, 12, (System.Array)expiryBytes, 0, expiryBytes.Length);
                    this.expiryDate = ByteConverter.BytesToHex(expiryBytes);
                    var dataKsnBytes = new byte[0x10];
                    System.Array.Copy((System.Array)data, 14, (System.Array)dataKsnBytes, 0, dataKsnBytes.Length);
                    this.dataKsn = ByteConverter.BytesToHex(dataKsnBytes);
                    var ksnBytes = new byte[0x10];
                    System.Array.Copy((System.Array)data, 30, (System.Array)ksnBytes, 0, ksnBytes.Length);
                    this.ksn = ByteConverter.BytesToHex(ksnBytes);
                    var track2Len = string.Concat((object)(data[0x2e] & 255));
                    var track3Len = string.Concat((object)(data[0x2f] & 255));
                    this.track2Length = track2Len;
                    this.track3Length = track3Len;
                    var track2Bytes = new byte[40];
                    System.Array.Copy((System.Array)data, 0x30, (System.Array)track2Bytes, 0, track2Bytes.Length);
                    this.encTrack2 = ByteConverter.BytesToHex(track2Bytes);
                    // Track 3 spans 88–191, so this layout needs 192 bytes.
                    var track3Bytes = new byte[0x68];
                    System.Array.Copy((System.Array)data, 0x58, (System.Array)track3Bytes, 0, track3Bytes.Length);
                    this.encTrack3 = ByteConverter.BytesToHex(track3Bytes);
                }
                else if (data[0] == 0x60)
                {
                    this.formatId = ByteConverter.ByteToHex (data[0]) ?? string.Empty;
                    // Byte 1 becomes decimal version text and bytes 5–6 form a big-endian field
                    // mask, e.g. 0x60 and 0x00 give 0x6000, selecting PAN and expiry; bytes 2–4
                    // are not read.
                    this.packetVersion = string.Concat ((object)(data [1] & 255));
                    int mask = ((data[5] & 255) << 8) | (data[6] & 255);
                    // The ciphertext runs from byte 7 up to, but not including, the last byte of
                    // data, data.Length − 8 bytes; e.g. a 96-byte packet gives 88 bytes at 7–94.
                    var encrypted = new byte[data.Length - 8];
                    System.Array.Copy((System.Array)data, 7, (System.Array)encrypted, 0, encrypted.Length);
                    byte[] outData = new byte[encrypted.Length];
                    // The key is the hex form of a StringTable entry turned into bytes; the call
                    // replaces outData through its out parameter.
                    RetailMacCipher.DecryptWithTripleDes (encrypted, ByteConverter.HexToBytes (StringTable.fns (-1170939473)), out outData);
                    // XORs each byte from offset 8 on with the ciphertext byte 8 positions
                    // earlier, chaining each 8-byte block to the previous ciphertext block as in
                    // CBC; the first block stays as decrypted.
                    for (int j = 8; j < outData.Length; j++) {
                        outData [j] = (byte)(outData[j] ^ encrypted[j - 8]);
                    }
                    // The last decrypted byte is a checksum over all bytes before it; on mismatch
                    // the error goes to pVar and every field except formatId and packetVersion
                    // stays empty.
                    byte[] payload = new byte[outData.Length - 1];
                    System.Array.Copy ((System.Array)outData, 0, (System.Array)payload, 0, payload.Length);
                    if (Checksum3.Compute (payload) != outData [outData.Length - 1]) {
                        pVar.StartErrorAsync (ErrorCode2.efx, Messages.efp);
                    }
                    else {
                        // position walks outData as mask bits 0x8000 down to 0x40 are tested in
                        // turn; absent fields take no space, so these blocks must stay in bit
                        // order.
                        int position = 0;
                        byte[] fieldBytes;
                        if ((mask & 32768) != 0) {
                            // Big-endian settings word: bits 15–13 mode, 12 key scheme, 11–10
                            // variant, 9–7 cipher, 6–5 padding, 4 track flag; e.g. 0x4000 gives
                            // mode 2 and zero for the rest. Values without a branch (mode or
                            // cipher 4–7, variant or padding 3) leave that field empty.
                            int settings = ((outData[position] & 255) << 8) | (outData[position + 1] & 255);
                            position += 2;
                            int modeValue = (settings >> 13) & 7;
                            if (modeValue == 0) {
                                this.encryptionMode = StringTable.fns(-1170939436);
                            }
                            else if (modeValue == 1) {
                                this.encryptionMode = StringTable.fns(-1170939423);
                            }
                            else if (modeValue == 2) {
                                this.encryptionMode = StringTable.fns(-1170939398);
                            }
                            else if (modeValue == 3) {
                                this.encryptionMode = StringTable.fns(-1170939404);
                            }
                            if ((settings & 0x1000) == 0) {
                                this.keyScheme = StringTable.fns(-1170938354);
                            }
                            else {
                                this.keyScheme = StringTable.fns(-1170938344);
                            }
                            int variantValue = (settings >> 10) & 3;
                            if (variantValue == 0) {
                                this.keyVariant = StringTable.fns(-1170938350);
                            }
                            else if (variantValue == 1) {
                                this.keyVariant = StringTable.fns(-1170938329);
                            }
                            else if (variantValue == 2) {
                                this.keyVariant = StringTable.fns(-1170938318);
                            }
                            int cipherValue = (settings >> 7) & 7;
                            if (cipherValue == 0) {
                                this.cipherMode = StringTable.fns(-1170938299);
                            }
                            else if (cipherValue == 1) {
                                this.cipherMode = StringTable.fns(-1170938283);
                            }
                            else if (cipherValue == 2) {
                                this.cipherMode = StringTable.fns(-1170938271);
                            }
                            else if (cipherValue == 3) {
                                this.cipherMode = StringTable.fns(-1170938243);
                            }
                            int paddingValue = (settings >> 5) & 3;
                            if (paddingValue == 0) {
                                this.paddingMode = StringTable.fns(-1170938212);
                            }
                            else if (paddingValue == 1) {
                                this.paddingMode = StringTable.fns(-1170938207);
                            }
                            else if (paddingValue == 2) {
                                this.paddingMode = StringTable.fns(-1170938167);
                            }
                            if ((settings & 0x10) == 0) {
                                this.trackFlag = StringTable.fns(-1170977877);
                            }
                            else {
                                this.trackFlag = StringTable.fns(-1170977881);
                            }
                        }
                        if ((mask & 0x4000) != 0) {
                            int panLength = outData[position] & 255;
                            fieldBytes = new byte[3];
                            System.Array.Copy((System.Array)outData, position + 1, (System.Array)fieldBytes, 0, fieldBytes.Length);
                            string panPrefix = ByteConverter.BytesToHex(fieldBytes);
                            // When the lower-cased prefix text ends with a StringTable entry, only
                            // its first 4 characters are kept, and the padding loop then adds one
                            // entry for each character dropped.
                            panPrefix  = panPrefix.ToLower().EndsWith (StringTable.fns (-1170977871)) ? panPrefix.Substring (0, 4) : panPrefix;
                            fieldBytes = new byte[2];
                            System.Array.Copy((System.Array)outData, position + 4, (System.Array)fieldBytes, 0, fieldBytes.Length);
                            string panSuffix = ByteConverter.BytesToHex(fieldBytes);
                            this.maskedPan = panPrefix;
                            for (int j = 0; j < (panLength - panPrefix.Length) - panSuffix.Length; j++) {
                                this.maskedPan += StringTable.fns(-1170970625);
                            }
                            this.maskedPan += panSuffix;
                            // The PAN entry is a length byte, 3 prefix bytes and 2 suffix bytes, 6
                            // in all.
                            position += 6;
                        }
                        if ((mask & 0x2000) != 0) {
                            fieldBytes = new byte[2];
                            System.Array.Copy((System.Array)outData, position, (System.Array)fieldBytes, 0, fieldBytes.Length);
                            this.expiryDate = ByteConverter.BytesToHex(fieldBytes);
                            position += 2;
                        }
                        if ((mask & 0x1000) != 0) {
                            fieldBytes = new byte[0x1a];
                            System.Array.Copy((System.Array)outData, position, (System.Array)fieldBytes, 0, fieldBytes.Length);
                            this.cardholderName = ByteConverter.BytesToText(fieldBytes);
                            position += 0x1a;
                        }
                        if ((mask & 0x800) != 0) {
                            fieldBytes = new byte[2];
                            System.Array.Copy((System.Array)outData, position, (System.Array)fieldBytes, 0, fieldBytes.Length);
                            // Substring(0, 3) keeps the first three hex characters of the two
                            // bytes.
                            this.serviceCode = ByteConverter.BytesToHex(fieldBytes).Substring(0, 3);
                            position += fieldBytes.Length;
                        }
                        if ((mask & 0x400) != 0) {
                            int ksnLength = outData[position] & 255;
                            // ksnLength counts hex digits, so the byte count rounds up: 20 digits
                            // read 10 bytes, and 19 digits also read 10 bytes with the text cut to
                            // 19.
                            fieldBytes = new byte[(int)System.Math.Ceiling ((double)(((double)ksnLength) / 2.0))];
                            System.Array.Copy((System.Array)outData, position + 1, (System.Array)fieldBytes, 0, fieldBytes.Length);
                            this.ksn = ByteConverter.BytesToHex(fieldBytes).Substring(0, ksnLength);
                            position += 1 + fieldBytes.Length;
                        }
                        if ((mask & 0x200) != 0) {
                            this.track1Length = string.Concat((object)(outData[position] & 255));
                            fieldBytes = new byte[80];
                            System.Array.Copy((System.Array)outData, position + 1, (System.Array)fieldBytes, 0, fieldBytes.Length);
                            this.encTrack1 = ByteConverter.BytesToHex(fieldBytes);
                            // One length byte plus the 80-byte block.
                            position += 0x51;
                        }
                        if ((mask & 0x100) != 0) {
                            this.track2Length = string.Concat((object)(outData[position] & 255));
                            // Track 2 is 48 bytes when encryptionMode equals the entry set for
                            // mode value 2, otherwise 40; this relies on the settings word decoded
                            // under bit 0x8000 first, and stays 40 when that bit is clear.
                            int track2Size = (this.encryptionMode == StringTable.fns(-1170939398)) ? 0x30 : 40;
                            fieldBytes = new byte[track2Size];
                            System.Array.Copy((System.Array)outData, position + 1, (System.Array)fieldBytes, 0, fieldBytes.Length);
                            this.encTrack2 = ByteConverter.BytesToHex(fieldBytes);
                            position += 1 + track2Size;
                        }
                        if ((mask & 0x80) != 0) {
                            this.track3Length = string.Concat((object)(outData[position] & 255));
                            fieldBytes = new byte[0x70];
                            System.Array.Copy((System.Array)outData, position + 1, (System.Array)fieldBytes, 0, fieldBytes.Length);
                            this.encTrack3 = ByteConverter.BytesToHex(fieldBytes);
                            // One length byte plus the 112-byte block.
                            position += 0x71;
                        }
                        if ((mask & 0x40) != 0) {
                            // Clear PAN as in format 0x46, a length byte then 10 bytes of hex cut
                            // to that length; position is not advanced because no field follows.
                            int panLength = outData[position] & 255;
                            fieldBytes = new byte[10];
                            System.Array.Copy((System.Array)outData, position + 1, (System.Array)fieldBytes, 0, fieldBytes.Length);
                            this.pan = ByteConverter.BytesToHex(fieldBytes).Substring(0, panLength);
                        }
                    }
                }
                else if (data[0] == 0x61) {
                    int position;
                    position = 0;
                    this.formatId = ByteConverter.ByteToHex(data[position]) ?? string.Empty;
                    position++;
                    // Format 0x61 wraps a value whose byte length is in byte 1 and which starts at
                    // byte 2; its hex form is split into a dictionary by
                    // DeviceSession2.ParseKeyValues.
                    int length = data[position] & 255;
                    position++;
                    var valueBytes = new byte[length];
                    System.Array.Copy((System.Array)data, position, (System.Array)valueBytes, 0, valueBytes.Length);
                    System.Collections.Generic.Dictionary<string, string> dictionary = DeviceSession2.ParseKeyValues(ByteConverter.BytesToHex(valueBytes));
                    // The lookups use the same StringTable keys that ToDictionary emits for
                    // maskedPan, additionalData and serviceCode; a key missing from the parsed
                    // data makes the indexer throw KeyNotFoundException. The maskedPan value is
                    // hex, turned back into bytes and read as text.
                    this.maskedPan = ByteConverter.BytesToText(ByteConverter.HexToBytes(dictionary[StringTable.fns(-1170977848)]));
                    this.additionalData = dictionary[StringTable.fns(-1170978714)];
                    this.serviceCode = dictionary[StringTable.fns(-1170978808)];
                }
                else if (data[0] == 100) {
                    int i;
                    this.formatId = ByteConverter.ByteToHex(data[0]) ?? string.Empty;
                    // Format 0x64 (100) uses the 0x36 masked-PAN layout, then an 8-byte random
                    // number at 9–16 and a 16-byte KSN at 17–32.
                    var numberText = data[1] & 255;
                    var prefixBytes = new byte[3];
                    System.Array.Copy((System.Array)data, 2, (System.Array)prefixBytes, 0, prefixBytes.Length);
                    var prefix = ByteConverter.BytesToHex(prefixBytes);
                    var suffixBytes = new byte[2];
                    System.Array.Copy((System.Array)data, 5, (System.Array)suffixBytes, 0, suffixBytes.Length);
                    var suffix = ByteConverter.BytesToHex(suffixBytes);
                    this.maskedPan = prefix;
                    for (i = 0; i < (numberText - prefix.Length) - suffix.Length; i++) {
                        this.maskedPan += StringTable.fns(-1170970625);
                    }
                    this.maskedPan += suffix;
                    var expiryBytes = new byte[2];
                    System.Array.Copy((System.Array)data, 7, (System.Array)expiryBytes, 0, expiryBytes.Length);
                    this.expiryDate = ByteConverter.BytesToHex(expiryBytes);
                    var randomBytes = new byte[8];
                    System.Array.Copy((System.Array)data, 9, (System.Array)randomBytes, 0, randomBytes.Length);
                    this.randomNumber = ByteConverter.BytesToHex(randomBytes);
                    var ksnBytes = new byte[0x10];
                    System.Array.Copy((System.Array)data, 0x11, (System.Array)ksnBytes, 0, ksnBytes.Length);
                    this.ksn = ByteConverter.BytesToHex(ksnBytes);
                    var track2Len = string.Concat((object)(data[0x21] & 255));
                    var track3Len = string.Concat((object)(data[0x22] & 255));
                    this.track2Length = track2Len;
                    this.track3Length = track3Len;
                    // Track 2 spans 35–58 and track 3 59–114.
                    var track2Bytes = new byte[0x18];
                    System.Array.Copy((System.Array)data, 0x23, (System.Array)track2Bytes, 0, track2Bytes.Length);
                    this.encTrack2 = ByteConverter.BytesToHex(track2Bytes);
                    var track3Bytes = new byte[0x38];
                    System.Array.Copy((System.Array)data, 0x3b, (System.Array)track3Bytes, 0, track3Bytes.Length);
                    this.encTrack3 = ByteConverter.BytesToHex(track3Bytes);
                    // The optional 2-byte service code at 115–116 is read only when the packet has
                    // at least 117 bytes.
                    if (data.Length >= 0x75) {
                        var serviceCodeBytes = new byte[2];
                        System.Array.Copy((System.Array)data, 0x73, (System.Array)serviceCodeBytes, 0, serviceCodeBytes.Length);
                        this.serviceCode = ByteConverter.BytesToHex(serviceCodeBytes).Substring(0, 3);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Builds a new dictionary of 18 fields in a fixed order, keyed by StringTable entries;
    /// encryptionMode, keyScheme, keyVariant, cipherMode and packetVersion are left out of it.
    /// </summary>
    internal System.Collections.Generic.Dictionary<string, string> ToDictionary()
    {
        var dictionary = new System.Collections.Generic.Dictionary<string, string>();
        dictionary.Add(StringTable.fns(-1170965810), this.formatId);
        dictionary.Add(StringTable.fns(-1170977848), this.maskedPan);
        dictionary.Add(StringTable.fns(-1170977832), this.pan);
        dictionary.Add(StringTable.fns(-1170977838), this.expiryDate);
        dictionary.Add(StringTable.fns(-1170977819), this.cardholderName);
        dictionary.Add(StringTable.fns(-1170972846), this.ksn);
        dictionary.Add(StringTable.fns(-1170978808), this.serviceCode);
        dictionary.Add(StringTable.fns(-1170978790), this.track1Length);
        dictionary.Add(StringTable.fns(-1170978769), this.track2Length);
        dictionary.Add(StringTable.fns(-1170978768), this.track3Length);
        dictionary.Add(StringTable.fns(-1170978747), this.encTracks);
        dictionary.Add(StringTable.fns(-1170978652), this.encTrack1);
        dictionary.Add(StringTable.fns(-1170978621), this.encTrack2);
        dictionary.Add(StringTable.fns(-1170978578), this.encTrack3);
        dictionary.Add(StringTable.fns(-1170978731), this.rawCardholderName);
        dictionary.Add(StringTable.fns(-1170978714), this.additionalData);
        dictionary.Add(StringTable.fns(-1170988262), this.randomNumber);
        dictionary.Add(StringTable.fns(-1170978677), this.dataKsn);
        // Passes one concatenated text to CommandHelper.Reset: 23 values, each preceded by its own
        // label entry and followed by the same separator entry. Unlike the dictionary, it includes
        // the settings fields and packetVersion.
        CommandHelper.Reset(string.Empty + StringTable.fns(-1170978562) + this.formatId + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978535) + this.maskedPan + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978517) + this.pan + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978521) + this.expiryDate + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978488) + this.cardholderName + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978479) + this.ksn + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978451) + this.serviceCode + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978447) + this.track1Length + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978428) + this.track2Length + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978389) + this.track3Length + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978370) + this.encTracks + StringTable.fns(-1170938147) +
            StringTable.fns(-1170977218) + this.encTrack1 + StringTable.fns(-1170938147) +
            StringTable.fns(-1170977216) + this.encTrack2 + StringTable.fns(-1170938147) +
            StringTable.fns(-1170977198) + this.encTrack3 + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978368) + this.rawCardholderName + StringTable.fns(-1170938147) +
            StringTable.fns(-1170938156) + this.encryptionMode + StringTable.fns(-1170938147) +
            StringTable.fns(-1170938128) + this.keyScheme + StringTable.fns(-1170938147) +
            StringTable.fns(-1170938087) + this.keyVariant + StringTable.fns(-1170938147) +
            StringTable.fns(-1170938065) + this.cipherMode + StringTable.fns(-1170938147) +
            StringTable.fns(-1170938059) + this.packetVersion + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978345) + this.additionalData + StringTable.fns(-1170938147) +
            StringTable.fns(-1170978310) + this.randomNumber + StringTable.fns(-1170938147) +
            StringTable.fns(-1170977279) + this.dataKsn + StringTable.fns(-1170938147));
        return dictionary;
    }
}
