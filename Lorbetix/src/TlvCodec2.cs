/*
 * Converts values between hex text, bytes and the tag-length-value strings that reader commands
 * are built from, and reads such structures back. Most encoders return null instead of throwing
 * when a value does not fit, so callers must test each result before they append it to a command.
 * EncodeField picks a size rule by tag, calls EncodeByType for the type conversion and
 * EncodeLength for the length prefix, then joins tag, length and value. The amount builders pad
 * every amount to 12 digits, taking the decimal count from an explicit exponent or from the
 * TagTypes table, which the static constructor fills once. Other helpers parse key entries, map
 * device error codes, build and sign data blocks, and do small conversions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using almelor;
using ClassicDesktop = Lorbetix.ValsaVel.ClassicDesktop;
using CapkEntry = CapkRecord;
using CurrencyCharacterInfo = Lorbetix.ValsaVel.ClassicDesktop.CurrencyCharacter;
using KeyType = Lorbetix.ValsaVel.ClassicDesktop.EncryptionKeyUsage;

/// <summary>
/// Maps a currency code, as 4 hex digits, to the number of decimal places used in its amount
/// fields. The amount builders read it when no exponent is passed, so a code missing here makes
/// them return null.
/// </summary>
internal sealed class TlvCodec2 {
    //************************
    //* STATIC METHODS/FIELDS
    //************************
    internal static readonly Dictionary<String, Int32> TagTypes = new Dictionary<String, Int32> ();
    /// <summary>
    /// Index 0 to 15 gives the uppercase hex digit, so a byte's high nibble (value &gt;&gt; 4) and
    /// low nibble (value &amp; 0x0F) pick its two characters directly. Every hand-written hex
    /// encoder in this class reads this one shared array, so changing an element would change all
    /// their output at once.
    /// </summary>
    internal static readonly Char[] HexDigits = "0123456789ABCDEF".ToCharArray ();

    /// <summary>
    /// Marked as UTC, so subtracting it from DateTime.UtcNow in UnixTimeMilliseconds compares two
    /// UTC instants and no local offset or daylight shift enters the result.
    /// </summary>
    private static readonly DateTime UnixEpoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The 0, 2 or 3 stored with each code is the count of decimals. If a key were added twice, Add
    /// would throw and the type would fail to initialize on first use.
    /// </summary>
    static TlvCodec2 () {
        // The keys come from StringTable.fns and are later matched with ContainsKey, which uses
        // the dictionary's default ordinal, case-sensitive comparer. A lookup key therefore has to
        // use the same letter case as these entries: the amount builders pad their key to 4
        // characters but never change its case, so a code given in the other case is not found and
        // they return null. The first 20 entries here carry 0 decimals.
        TagTypes.Add (StringTable.fns (-1170932602), 0);
        TagTypes.Add (StringTable.fns (-1170932589), 0);
        TagTypes.Add (StringTable.fns (-1170932564), 0);
        TagTypes.Add (StringTable.fns (-1170932551), 0);
        TagTypes.Add (StringTable.fns (-1170932558), 0);
        TagTypes.Add (StringTable.fns (-1170932529), 0);
        TagTypes.Add (StringTable.fns (-1170932520), 0);
        TagTypes.Add (StringTable.fns (-1170932523), 0);
        TagTypes.Add (StringTable.fns (-1170932498), 0);
        TagTypes.Add (StringTable.fns (-1170932485), 0);
        TagTypes.Add (StringTable.fns (-1170932492), 0);
        TagTypes.Add (StringTable.fns (-1170932479), 0);
        TagTypes.Add (StringTable.fns (-1170932454), 0);
        TagTypes.Add (StringTable.fns (-1170932457), 0);
        TagTypes.Add (StringTable.fns (-1170932448), 0);
        TagTypes.Add (StringTable.fns (-1170932419), 0);
        TagTypes.Add (StringTable.fns (-1170932426), 0);
        TagTypes.Add (StringTable.fns (-1170932413), 0);
        TagTypes.Add (StringTable.fns (-1170932388), 0);
        TagTypes.Add (StringTable.fns (-1170932375), 0);
        // From here on the next 144 entries all carry 2 decimals, so for these codes an amount
        // such as 12.5 is padded to ten integer digits and two fraction digits.
        TagTypes.Add (StringTable.fns (-1170991839), 2);
        TagTypes.Add (StringTable.fns (-1170932382), 2);
        TagTypes.Add (StringTable.fns (-1170932353), 2);
        TagTypes.Add (StringTable.fns (-1170932344), 2);
        TagTypes.Add (StringTable.fns (-1170932347), 2);
        TagTypes.Add (StringTable.fns (-1170932322), 2);
        TagTypes.Add (StringTable.fns (-1170959221), 2);
        TagTypes.Add (StringTable.fns (-1170932309), 2);
        TagTypes.Add (StringTable.fns (-1170932316), 2);
        TagTypes.Add (StringTable.fns (-1170932303), 2);
        TagTypes.Add (StringTable.fns (-1170932278), 2);
        TagTypes.Add (StringTable.fns (-1170932281), 2);
        TagTypes.Add (StringTable.fns (-1170932272), 2);
        TagTypes.Add (StringTable.fns (-1170932243), 2);
        TagTypes.Add (StringTable.fns (-1170932250), 2);
        TagTypes.Add (StringTable.fns (-1170932237), 2);
        TagTypes.Add (StringTable.fns (-1170935284), 2);
        TagTypes.Add (StringTable.fns (-1170935271), 2);
        TagTypes.Add (StringTable.fns (-1170959897), 2);
        TagTypes.Add (StringTable.fns (-1170958688), 2);
        TagTypes.Add (StringTable.fns (-1170935278), 2);
        TagTypes.Add (StringTable.fns (-1170935249), 2);
        TagTypes.Add (StringTable.fns (-1170935240), 2);
        TagTypes.Add (StringTable.fns (-1170935243), 2);
        TagTypes.Add (StringTable.fns (-1170935218), 2);
        TagTypes.Add (StringTable.fns (-1170935205), 2);
        TagTypes.Add (StringTable.fns (-1170957209), 2);
        TagTypes.Add (StringTable.fns (-1170957140), 2);
        TagTypes.Add (StringTable.fns (-1170935212), 2);
        TagTypes.Add (StringTable.fns (-1170935199), 2);
        TagTypes.Add (StringTable.fns (-1170956892), 2);
        TagTypes.Add (StringTable.fns (-1170956854), 2);
        TagTypes.Add (StringTable.fns (-1170935174), 2);
        TagTypes.Add (StringTable.fns (-1170935177), 2);
        TagTypes.Add (StringTable.fns (-1170935168), 2);
        TagTypes.Add (StringTable.fns (-1170935139), 2);
        TagTypes.Add (StringTable.fns (-1170935146), 2);
        TagTypes.Add (StringTable.fns (-1170935133), 2);
        TagTypes.Add (StringTable.fns (-1170935108), 2);
        TagTypes.Add (StringTable.fns (-1170935095), 2);
        TagTypes.Add (StringTable.fns (-1170935102), 2);
        TagTypes.Add (StringTable.fns (-1170935073), 2);
        TagTypes.Add (StringTable.fns (-1170935064), 2);
        TagTypes.Add (StringTable.fns (-1170935067), 2);
        TagTypes.Add (StringTable.fns (-1170935042), 2);
        TagTypes.Add (StringTable.fns (-1170935029), 2);
        TagTypes.Add (StringTable.fns (-1170935036), 2);
        TagTypes.Add (StringTable.fns (-1170935023), 2);
        TagTypes.Add (StringTable.fns (-1170934998), 2);
        TagTypes.Add (StringTable.fns (-1170935001), 2);
        TagTypes.Add (StringTable.fns (-1170934992), 2);
        TagTypes.Add (StringTable.fns (-1170934963), 2);
        TagTypes.Add (StringTable.fns (-1170934970), 2);
        TagTypes.Add (StringTable.fns (-1170934957), 2);
        TagTypes.Add (StringTable.fns (-1170934932), 2);
        TagTypes.Add (StringTable.fns (-1170934919), 2);
        TagTypes.Add (StringTable.fns (-1170934926), 2);
        TagTypes.Add (StringTable.fns (-1170934897), 2);
        TagTypes.Add (StringTable.fns (-1170934888), 2);
        TagTypes.Add (StringTable.fns (-1170934891), 2);
        TagTypes.Add (StringTable.fns (-1170934866), 2);
        TagTypes.Add (StringTable.fns (-1170934853), 2);
        TagTypes.Add (StringTable.fns (-1170934860), 2);
        TagTypes.Add (StringTable.fns (-1170934847), 2);
        TagTypes.Add (StringTable.fns (-1170934822), 2);
        TagTypes.Add (StringTable.fns (-1170934825), 2);
        TagTypes.Add (StringTable.fns (-1170934816), 2);
        TagTypes.Add (StringTable.fns (-1170934787), 2);
        TagTypes.Add (StringTable.fns (-1170934794), 2);
        TagTypes.Add (StringTable.fns (-1170935805), 2);
        TagTypes.Add (StringTable.fns (-1170935780), 2);
        TagTypes.Add (StringTable.fns (-1170935767), 2);
        TagTypes.Add (StringTable.fns (-1170935774), 2);
        TagTypes.Add (StringTable.fns (-1170935745), 2);
        TagTypes.Add (StringTable.fns (-1170935736), 2);
        TagTypes.Add (StringTable.fns (-1170935739), 2);
        TagTypes.Add (StringTable.fns (-1170935714), 2);
        TagTypes.Add (StringTable.fns (-1170935701), 2);
        TagTypes.Add (StringTable.fns (-1170935708), 2);
        TagTypes.Add (StringTable.fns (-1170935695), 2);
        TagTypes.Add (StringTable.fns (-1170935670), 2);
        TagTypes.Add (StringTable.fns (-1170935673), 2);
        TagTypes.Add (StringTable.fns (-1170935664), 2);
        TagTypes.Add (StringTable.fns (-1170935635), 2);
        TagTypes.Add (StringTable.fns (-1170935642), 2);
        TagTypes.Add (StringTable.fns (-1170935629), 2);
        TagTypes.Add (StringTable.fns (-1170935604), 2);
        TagTypes.Add (StringTable.fns (-1170935591), 2);
        TagTypes.Add (StringTable.fns (-1170935598), 2);
        TagTypes.Add (StringTable.fns (-1170935569), 2);
        TagTypes.Add (StringTable.fns (-1170935560), 2);
        TagTypes.Add (StringTable.fns (-1170935563), 2);
        TagTypes.Add (StringTable.fns (-1170935538), 2);
        TagTypes.Add (StringTable.fns (-1170935525), 2);
        TagTypes.Add (StringTable.fns (-1170935532), 2);
        TagTypes.Add (StringTable.fns (-1170935519), 2);
        TagTypes.Add (StringTable.fns (-1170935494), 2);
        TagTypes.Add (StringTable.fns (-1170935497), 2);
        TagTypes.Add (StringTable.fns (-1170935488), 2);
        TagTypes.Add (StringTable.fns (-1170935459), 2);
        TagTypes.Add (StringTable.fns (-1170935466), 2);
        TagTypes.Add (StringTable.fns (-1170935453), 2);
        TagTypes.Add (StringTable.fns (-1170935428), 2);
        TagTypes.Add (StringTable.fns (-1170935415), 2);
        TagTypes.Add (StringTable.fns (-1170935422), 2);
        TagTypes.Add (StringTable.fns (-1170935393), 2);
        TagTypes.Add (StringTable.fns (-1170935384), 2);
        TagTypes.Add (StringTable.fns (-1170935387), 2);
        TagTypes.Add (StringTable.fns (-1170935362), 2);
        TagTypes.Add (StringTable.fns (-1170935349), 2);
        TagTypes.Add (StringTable.fns (-1170935356), 2);
        TagTypes.Add (StringTable.fns (-1170935343), 2);
        TagTypes.Add (StringTable.fns (-1170935318), 2);
        TagTypes.Add (StringTable.fns (-1170935321), 2);
        TagTypes.Add (StringTable.fns (-1170935312), 2);
        TagTypes.Add (StringTable.fns (-1170934259), 2);
        TagTypes.Add (StringTable.fns (-1170934266), 2);
        TagTypes.Add (StringTable.fns (-1170934253), 2);
        TagTypes.Add (StringTable.fns (-1170934228), 2);
        TagTypes.Add (StringTable.fns (-1170934215), 2);
        TagTypes.Add (StringTable.fns (-1170934222), 2);
        TagTypes.Add (StringTable.fns (-1170934193), 2);
        TagTypes.Add (StringTable.fns (-1170934184), 2);
        TagTypes.Add (StringTable.fns (-1170934187), 2);
        TagTypes.Add (StringTable.fns (-1170934162), 2);
        TagTypes.Add (StringTable.fns (-1170934149), 2);
        TagTypes.Add (StringTable.fns (-1170934156), 2);
        TagTypes.Add (StringTable.fns (-1170934143), 2);
        TagTypes.Add (StringTable.fns (-1170934118), 2);
        TagTypes.Add (StringTable.fns (-1170934121), 2);
        TagTypes.Add (StringTable.fns (-1170934112), 2);
        TagTypes.Add (StringTable.fns (-1170934083), 2);
        TagTypes.Add (StringTable.fns (-1170934090), 2);
        TagTypes.Add (StringTable.fns (-1170934077), 2);
        TagTypes.Add (StringTable.fns (-1170934052), 2);
        TagTypes.Add (StringTable.fns (-1170934039), 2);
        TagTypes.Add (StringTable.fns (-1170934046), 2);
        TagTypes.Add (StringTable.fns (-1170934017), 2);
        TagTypes.Add (StringTable.fns (-1170934008), 2);
        TagTypes.Add (StringTable.fns (-1170934011), 2);
        TagTypes.Add (StringTable.fns (-1170933986), 2);
        TagTypes.Add (StringTable.fns (-1170933973), 2);
        TagTypes.Add (StringTable.fns (-1170933980), 2);
        TagTypes.Add (StringTable.fns (-1170933967), 2);
        // The last seven entries carry 3 decimals, the largest count stored in the table; with 3
        // decimals an amount keeps only 9 integer digits because the total is fixed at 12.
        TagTypes.Add (StringTable.fns (-1170933942), 3);
        TagTypes.Add (StringTable.fns (-1170933945), 3);
        TagTypes.Add (StringTable.fns (-1170933936), 3);
        TagTypes.Add (StringTable.fns (-1170933907), 3);
        TagTypes.Add (StringTable.fns (-1170933914), 3);
        TagTypes.Add (StringTable.fns (-1170933901), 3);
        TagTypes.Add (StringTable.fns (-1170933876), 3);
    }

    /// <summary>
    /// Calling this does nothing itself, but it touches the type, so the static constructor and
    /// table fill run at that point.
    /// </summary>
    internal static void EmptyInit () {
    }

    /// <summary>
    /// BitConverter.ToString writes uppercase pairs separated by '-'; with a single byte there is
    /// no separator, so the Replace changes nothing and 0x0A gives "0A", always two characters.
    /// </summary>
    internal static String ByteToHexString (Byte value) {
        return BitConverter.ToString (new Byte[] { value }).Replace ("-", String.Empty);
    }

    /// <summary>
    /// The uppercase pairs from BitConverter.ToString are joined by removing the '-' separators:
    /// {0x01, 0xAB} first gives "01-AB" and then "01AB". An empty array gives an empty string, and
    /// a null array makes BitConverter throw ArgumentNullException.
    /// </summary>
    internal static String BytesToHex (Byte[] data) {
        return BitConverter.ToString (data).Replace ("-", String.Empty);
    }

    /// <summary>
    /// The output covers at most count bytes. A count larger than the array gives the whole array;
    /// a count of zero or less gives an empty string.
    /// </summary>
    internal static String BytesToHexPrefix (Byte[] data, Int32 count) {
        // length starts as the full array length and drops to count only when count is smaller, so
        // after the two checks below it holds the smaller of the two, never less than zero.
        Int32 length = data.Length;
        Int32 index;
        Char[] chars;
        Int32 current;

        if (count < length) {
            length = count;
        }
        // A negative count would give a negative array size, so the length is clamped to zero.
        if (length < 0) {
            length = 0;
        }

        // Two characters per byte: with count 3 over a 5-byte array this allocates 6 characters,
        // and the loop below fills exactly those 6.
        chars = new Char[length * 2];

        // Both limits are checked so a count past the array end never reads out of bounds.
        for (index = 0; index < data.Length && index < count; index++) {
            // current >> 4 selects the high nibble and current & 0x0F the low one, written at
            // positions 2i and 2i+1: 0xA7 at index 1 puts 'A' at position 2 and '7' at position 3.
            current = data[index] & 0xFF;
            chars[(index * 2)] = HexDigits [current >> 4];
            chars[(index * 2) + 1] = HexDigits [current & 0x0F];
        }

        return new String (chars);
    }

    /// <summary>
    /// The result is ASCII hex as bytes, two per input byte, uppercase. For example 0x3A becomes
    /// the bytes for '3' and 'A'.
    /// </summary>
    internal static Byte[] BytesToHexAscii (Byte[] data) {
        // Each input byte needs two output bytes. The casts below are lossless because every entry
        // of HexDigits is an ASCII character whose code fits in one byte, so 0x3A yields 0x33 and
        // 0x41.
        Byte[] result = new Byte[data.Length * 2];
        Int32 index;
        Int32 current;

        for (index = 0; index < data.Length; index++) {
            current = data[index] & 0xFF;
            result[(index * 2)] = (Byte)HexDigits [current >> 4];
            result[(index * 2) + 1] = (Byte)HexDigits [current & 0x0F];
        }

        return result;
    }

    /// <summary>
    /// Same clamping as BytesToHexPrefix, but the digits are written as ASCII bytes: count 2 over
    /// {0x12, 0x34, 0x56} gives the four bytes for "1234", and a count of zero or less, or an empty
    /// array, gives an empty array.
    /// </summary>
    internal static Byte[] BytesToHexAsciiPrefix (Byte[] data, Int32 count) {
        Int32 length = data.Length;
        Int32 index;
        Byte[] result;
        Int32 current;

        if (count < length) {
            length = count;
        }
        if (length < 0) {
            length = 0;
        }

        result = new Byte[length * 2];

        // Both limits are tested so a count larger than the array stops at the array's end instead
        // of reading past it; the result was already sized to the smaller of the two.
        for (index = 0; index < data.Length && index < count; index++) {
            current = data[index] & 0xFF;
            result[(index * 2)] = (Byte)HexDigits [current >> 4];
            result[(index * 2) + 1] = (Byte)HexDigits [current & 0x0F];
        }

        return result;
    }

    /// <summary>
    /// Always returns exactly two bytes, high nibble first, as ASCII characters: 0x05 gives the
    /// bytes for '0' and '5', and 0xFF gives the bytes for 'F' and 'F'.
    /// </summary>
    internal static Byte[] ByteToHexAscii (Byte value) {
        Byte[] result = new Byte[2];
        Int32 current = value & 0xFF;

        result[0] = (Byte)HexDigits [current >> 4];
        result[1] = (Byte)HexDigits [current & 0x0F];

        return result;
    }

    /// <summary>
    /// A linear scan from the start, so the first match wins: looking for 0x02 in {1, 2, 2} gives
    /// 1. The result -1 means no match, which is also what an empty array gives.
    /// </summary>
    internal static Int32 IndexOfByte (Byte[] data, Byte value) {
        Int32 index;

        for (index = 0; index < data.Length; index++) {
            if (data[index] == value) {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Concatenating with "" formats the number as decimal text, so the result is the UTF-8 of its
    /// digits, not the raw byte: 7 gives one byte for '7' and 200 gives three bytes for "200".
    /// </summary>
    internal static Byte[] ByteToUtf8 (Byte value) {
        return Encoding.UTF8.GetBytes ("" + value);
    }

    /// <summary>
    /// The number is written as decimal text and then encoded, so 42 gives the two bytes for '4'
    /// and '2', and a negative value starts with the bytes of its minus sign.
    /// </summary>
    internal static Byte[] IntToUtf8 (Int32 value) {
        return Encoding.UTF8.GetBytes ("" + value);
    }

    /// <summary>
    /// Reads at most the first 4 bytes, big-endian; extra bytes are ignored. With 4 bytes and a top
    /// byte of 0x80 or more the result is negative. Null or empty gives 0.
    /// </summary>
    internal static Int32 BytesToBigEndianInt (Byte[] data) {
        if (data == null) {
            return 0;
        }
        if (data.Length >= 4) {
            // data[0] is not masked: it is promoted to int and shifted into the top byte, where
            // its high bit becomes the sign. {0x00, 0x00, 0x01, 0x2C} gives 300, while {0xFF,
            // 0xFF, 0xFF, 0xFF} gives -1.
            return (data[0] << 24) | ((data[1] & 0xff) << 16) | ((data[2] & 0xff) << 8) | (data[3] & 0xff);
        }
        else if (data.Length == 3) {
            // Arrays shorter than 4 bytes are read as a big-endian number of exactly that many
            // bytes, so {0x01, 0x2C} gives 300 and these shorter forms can never produce a
            // negative value.
            return ((data[0] & 0xff) << 16) | ((data[1] & 0xff) << 8) | (data[2] & 0xff);
        }
        else if (data.Length == 2) {
            return ((data[0] & 0xff) << 8) | (data[1] & 0xff);
        }
        else if (data.Length == 1) {
            return (data[0] & 0xff);
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Two passes: the first counts non-zero bytes to size the result exactly, the second copies
    /// them in order.
    /// </summary>
    internal static Byte[] RemoveZeroBytes (Byte[] data) {
        Int32 count = 0;
        Int32 index;
        Byte[] result;
        Int32 source;

        for (index = 0; index < data.Length; index++) {
            if (data[index] != 0) {
                count++;
            }
        }

        // The first pass has counted the non-zero bytes, so {0, 5, 0, 7} allocates 2 and the
        // second pass writes 5 then 7. An all-zero or empty input gives an empty array; a null
        // input throws on data.Length.
        result = new Byte[count];
        // count is reset and reused as the write position for the second pass, so it ends equal to
        // result.Length.
        count = 0;

        for (source = 0; source < data.Length; source++) {
            if (data[source] != 0) {
                result[count] = data[source];
                count++;
            }
        }

        return result;
    }

    /// <summary>
    /// The whole array is decoded, so a buffer zero-filled after its text comes back as the text
    /// alone: the bytes for "AB" followed by two zero bytes give "AB". A null array throws before
    /// decoding.
    /// </summary>
    internal static String Utf8Decode (Byte[] data) {
        // Only NUL characters at either end are trimmed; NULs in the middle stay.
        return Encoding.UTF8.GetString (data, 0, data.Length).Trim ('\0');
    }

    /// <summary>
    /// Accepts upper and lower case. The length must be even: an odd length reads past the end on
    /// the last pair and throws. Callers that need a yes/no answer go through IsValidHex, which
    /// checks the length first.
    /// </summary>
    internal static Byte[] HexStringToBytes (String hex) {
        // The result size is fixed up front at length / 2, and each pair starting at index i fills
        // byte i / 2. An empty string gives an empty array; a null string throws on hex.Length
        // before any work.
        Int32 length = hex.Length;
        Byte[] result = new Byte[length / 2];
        Int32 index;
        Int32 low;
        Int32 highChar;
        Int32 lowChar;
        Int32 high;

        for (index = 0; index < length; index += 2) {
            highChar = hex[index];
            lowChar = hex[index + 1];

            // The three accepted ranges are '0' to '9', 'A' to 'F' and 'a' to 'f' by character
            // code, each shifted to a value 0 to 15: 'c' (0x63) gives 0x63 - 0x61 + 10 = 12.
            if (highChar >= 0x30 && highChar <= 0x39) {
                high = highChar - 0x30;
            }
            else if (highChar >= 0x41 && highChar <= 0x46) {
                high = highChar - 0x41 + 0xA;
            }
            else if (highChar >= 0x61 && highChar <= 0x66) {
                high = highChar - 0x61 + 0xA;
            }
            else {
                // Any other character, such as a space, a '-' separator or 'G', aborts the whole
                // conversion with HexFormatException; the partly filled array is dropped and
                // nothing is returned.
                throw new HexFormatException ();
            }

            if (lowChar >= 0x30 && lowChar <= 0x39) {
                low = lowChar - 0x30;
            }
            else if (lowChar >= 0x41 && lowChar <= 0x46) {
                low = lowChar - 0x41 + 0xA;
            }
            else if (lowChar >= 0x61 && lowChar <= 0x66) {
                low = lowChar - 0x61 + 0xA;
            }
            else {
                throw new HexFormatException ();
            }

            // Each pair fills one output byte, e.g. "1F" gives 0x1F at index 0.
            result[index >> 1] = (Byte)((high << 4) | low);
        }

        return result;
    }

    /// <summary>
    /// Valid input is 0-9, A-F or a-f; anything else throws ArgumentOutOfRangeException.
    /// </summary>
    internal static Int32 HexCharToValue (Char c) {
        Int32 code = c;
        // The four tests reject exactly the gaps around the accepted ranges: below '0', between
        // '9' and 'A', between 'F' and 'a', and above 'f'. A character that passes all four is a
        // valid hex digit.
        if (code < 0x30) {
            throw new ArgumentOutOfRangeException ();
        }
        if (code > 0x39 && code < 0x41) {
            throw new ArgumentOutOfRangeException ();
        }
        if (code > 0x46 && code < 0x61) {
            throw new ArgumentOutOfRangeException ();
        }
        if (code > 0x66) {
            throw new ArgumentOutOfRangeException ();
        }

        // The offset turns the character code into its value: '7' is 0x37 - 0x30 = 7, 'B' is 0x42
        // - 0x37 = 11, 'b' is 0x62 - 0x57 = 11.
        return code - (code < 0x3A ? 0x30 : (code < 0x61 ? 0x37 : 0x57));
    }

    /// <summary>
    /// Null, empty and odd-length strings are rejected before parsing, so no exception from
    /// HexStringToBytes escapes.
    /// </summary>
    internal static bool IsValidHex (String hex) {
        // The length is tested before parsing, so the odd-length case that would read past the end
        // never reaches HexStringToBytes; the catch below only has to turn a bad character into
        // false.
        if (hex == null || hex.Length == 0) {
            return false;
        }
        if (hex.Length % 2 != 0) {
            return false;
        }

        try {
            // The parsed bytes are thrown away and only whether parsing completed matters, so a
            // check costs as much work and memory as a full conversion of the same text.
            HexStringToBytes (hex);
            return true;
        }
        catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// Returns the field value as even-length uppercase hex for the wire, or null when the value
    /// does not fit the requested type. The callers treat null as "reject this field".
    /// </summary>
    internal static String EncodeByType (Object value, Type type) {
        // Each branch accepts only the runtime value shapes it knows. A value of any other type
        // falls out of its branch to the null at the end, and so does a requested type that has no
        // branch here.
        if (type == typeof (Byte[])) {
            if (value is String) {
                String text = (String)value;
                // An odd-length hex string gets a leading zero, so "ABC" is sent as "0ABC".
                while (text.Length % 2 != 0) {
                    text = "0" + text;
                }
                if (IsValidHex (text)) {
                    return text;
                }
                return null;
            }
            if (value is Byte[]) {
                // Byte arrays are treated as already valid: nothing is checked or padded, and an
                // empty array gives an empty string rather than null, which callers then send as a
                // zero-length field.
                return BytesToHex ((Byte[])value);
            }
            if (value is Byte) {
                return ByteToHexString ((Byte)value);
            }
            // The characters are always sent as exactly 3 bytes: longer input is cut to 6 hex
            // digits and shorter input is padded with zeros on the right.
            if (value is CurrencyCharacterInfo[]) {
                // Each element adds one byte looked up in ByteTables.CurrencySymbolCodes, so one
                // element gives 2 digits that the code below pads to 6, and an empty array
                // produces no digits and returns null.
                String hex = String.Empty;
                CurrencyCharacterInfo[] items = (CurrencyCharacterInfo[])value;
                for (Int32 index = 0; index < items.Length; index++) {
                    hex += ByteToHexString (ByteTables.CurrencySymbolCodes [items [index]]);
                }
                if (hex.Equals (String.Empty)) {
                    return null;
                }
                if (hex.Length > 6) {
                    hex = hex.Substring (0, 6);
                }
                while (hex.Length < 6) {
                    hex += "0";
                }
                return hex;
            }
        }
        else if (type == typeof (CheckCardMode)) {
            if (value is CheckCardMode) {
                // The combined modes send the sum of their single-mode codes: SWIPE 01 plus INSERT
                // 02 gives 03, and all three together give 07. MANUAL_PAN_ENTRY and QR_CODE use 08
                // and 09, which are not such sums, and any other enum value, for example one cast
                // from an unlisted integer, gives null.
                switch ((CheckCardMode)value) {
                case CheckCardMode.SWIPE:
                    return "01";

                case CheckCardMode.INSERT:
                    return "02";

                case CheckCardMode.TAP:
                    return "04";

                case CheckCardMode.SWIPE_OR_INSERT:
                    return "03";

                case CheckCardMode.SWIPE_OR_TAP:
                    return "05";

                case CheckCardMode.INSERT_OR_TAP:
                    return "06";

                case CheckCardMode.SWIPE_OR_INSERT_OR_TAP:
                    return "07";

                case CheckCardMode.MANUAL_PAN_ENTRY:
                    return "08";

                case CheckCardMode.QR_CODE:
                    return "09";

                default:
                    return null;
                }
            }
        }
        else if (type == typeof (EmvOption)) {
            if (value is EmvOption) {
                EmvOption option = (EmvOption)value;

                // Only these two options have a code; any other EmvOption value returns null and
                // the field is dropped by EncodeField.
                switch (option) {
                case EmvOption.START:
                    return "00";

                case EmvOption.START_WITH_FORCE_ONLINE:
                    return "01";

                default:
                    return null;
                }
            }
        }
        else if (type == typeof (Int32)) {
            Int32 number;

            if (value is String) {
                try {
                    // Int32.Parse with the invariant culture accepts surrounding white space and a
                    // leading sign, so " +42" parses to 42. Text that is not a number, or one
                    // beyond the Int32 range, is caught here and gives null.
                    number = Int32.Parse ((String)value, CultureInfo.InvariantCulture);
                }
                catch (Exception) {
                    return null;
                }
            }
            else if (value is Int32) {
                // A boxed Int32 is used as is; other numeric types such as Int64 or Byte do not
                // match this test and fall to the null below.
                number = (Int32)value;
            }
            else {
                return null;
            }

            // Negative numbers are refused because "X" formatting would produce a two's-complement
            // value such as FFFFFFFF.
            if (number < 0) {
                return null;
            }

            // 300 formats as "12C" and is padded to "012C", 2 bytes.
            String hex = number.ToString ("X");
            // Only an odd digit count is padded, so the result is the shortest even length: 5
            // gives "05", 255 gives "FF" and 256 gives "0100". Callers that need a fixed width pad
            // or reject this afterwards.
            while (hex.Length % 2 != 0) {
                hex = "0" + hex;
            }

            return hex;
        }
        else if (type == typeof (CurrencyCharacterInfo [])) {
            // Only the first element's type is tested before the cast. Unlike the Byte[] branch,
            // the digits here come from ByteTables.CurrencyCharacterCodes and are neither cut nor
            // padded, so n elements give 2n digits.
            if (value is Array) {
                Array array = (Array)value;
                // An empty array or one of another element type falls through to the final null.
                if (array != null && array.Length > 0 && array.GetValue (0) is CurrencyCharacterInfo) {
                    String hex = String.Empty;
                    CurrencyCharacterInfo[] items = (CurrencyCharacterInfo[])value;
                    for (Int32 index = 0; index < items.Length; index++) {
                        hex += ByteToHexString (ByteTables.CurrencyCharacterCodes [items [index]]);
                    }

                    if (hex.Equals (String.Empty, StringComparison.OrdinalIgnoreCase)) {
                        return null;
                    }

                    return hex;
                }
            }
        }
        else if (type == typeof (Boolean)) {
            // Only "true" or "false" (in any case) parse; other text gives null, not "00".
            if (value is String) {
                try {
                    // Boolean.Parse ignores letter case and surrounding white space, so "TRUE" and
                    // " false " are accepted, while "1", "0" or "yes" throw and are turned into
                    // null.
                    if (Boolean.Parse ((String)value)) {
                        return "01";
                    }

                    return "00";
                }
                catch (Exception) {
                    return null;
                }
            }
            else if (value is Boolean) {
                // A boxed Boolean maps directly: true sends "01" and false "00", the same codes as
                // parsed text.
                if ((Boolean)value) {
                    return "01";
                }

                return "00";
            }
        }
        else if (type == typeof (ReadNdefRecord)) {
            if (value is ReadNdefRecord) {

                ReadNdefRecord record = (ReadNdefRecord)value;

                // READ_1ST maps to 00 and READ_NEXT to 01; any other value of the enum gives null.
                switch (record) {
                case ReadNdefRecord.READ_1ST:
                    return "00";

                case ReadNdefRecord.READ_NEXT:
                    return "01";

                default:
                    return null;
                }
            }
        }
        else if (type == typeof (LEDMode)) {
            if (value is LEDMode) {
                // Four fixed one-byte codes from 00 to 03; an enum value outside them returns null
                // so the field is not sent.
                switch ((LEDMode)value) {
                case LEDMode.DEFAULT:
                    return "00";

                case LEDMode.ON:
                    return "01";

                case LEDMode.OFF:
                    return "02";

                case LEDMode.FLASH:
                    return "03";

                default:
                    return null;
                }
            }
        }
        else if (type == typeof (VASTerminalMode)) {
            if (value is VASTerminalMode) {
                // The codes follow the listed members from 00 to 03; an unlisted value returns
                // null.
                switch ((VASTerminalMode)value) {
                case VASTerminalMode.SINGLE:
                    return "00";

                case VASTerminalMode.DUAL:
                    return "01";

                case VASTerminalMode.VAS:
                    return "02";

                case VASTerminalMode.PAYMENT:
                    return "03";

                default:
                    return null;
                }
            }
        }
        else if (type == typeof (ClassicDesktop.VASProtocolMode)) {
            if (value is ClassicDesktop.VASProtocolMode) {
                ClassicDesktop.VASProtocolMode mode = (ClassicDesktop.VASProtocolMode)value;

                // Only URL and FULL have codes; anything else returns null.
                switch (mode) {
                case ClassicDesktop.VASProtocolMode.URL:
                    return "00";

                case ClassicDesktop.VASProtocolMode.FULL:
                    return "01";

                default:
                    return null;
                }
            }
        }
        else if (type == typeof (AmountInputType)) {
            if (value is AmountInputType) {
                // The codes are assigned by name, not by member order: TIPS_ONLY is 03 and
                // AMOUNT_AND_CASHBACK is 01 even though TIPS_ONLY is listed first, so a new member
                // needs its code chosen explicitly.
                switch ((AmountInputType)value) {
                case AmountInputType.AMOUNT_ONLY:
                    return "00";

                case AmountInputType.TIPS_ONLY:
                    return "03";

                case AmountInputType.AMOUNT_AND_CASHBACK:
                    return "01";

                case AmountInputType.CASHBACK_ONLY:
                    return "02";

                case AmountInputType.AMOUNT_AND_TIPS:
                    return "04";

                case AmountInputType.AMOUNT_AND_TIPS_IN_PERCENTAGE:
                    return "05";

                default:
                    return null;
                }
            }
        }
        else if (type == typeof (DisplayPromptOption)) {
            if (value is DisplayPromptOption) {
                // Three one-byte codes from 00 to 02; any other value gives null.
                switch ((DisplayPromptOption)value) {
                case DisplayPromptOption.DISPLAY_ONLY:
                    return "00";

                case DisplayPromptOption.DISPLAY_WITH_CONFIRM_BUTTONS:
                    return "01";

                case DisplayPromptOption.DISPLAY_ONLY_WITHOUT_TIMEOUT:
                    return "02";

                default:
                    return null;
                }
            }
        }
        else if (type == typeof (DisplayPromptIcon)) {
            if (value is DisplayPromptIcon) {
                // Three icon codes from 00 to 02; any other value gives null.
                switch ((DisplayPromptIcon)value) {
                case DisplayPromptIcon.CHECK_MARK:
                    return "00";

                case DisplayPromptIcon.CROSS_MARK:
                    return "01";

                case DisplayPromptIcon.EXCLAMATION_MARK:
                    return "02";

                default:
                    return null;
                }
            }
        }
        else if (type == typeof (ClassicDesktop.DisplayPromptTone)) {
            if (value is ClassicDesktop.DisplayPromptTone) {
                ClassicDesktop.DisplayPromptTone tone = (ClassicDesktop.DisplayPromptTone)value;

                // SUCCESS_TONE is 00 and ALERT_TONE 01; any other value gives null.
                switch (tone) {
                case ClassicDesktop.DisplayPromptTone.SUCCESS_TONE:
                    return "00";

                case ClassicDesktop.DisplayPromptTone.ALERT_TONE:
                    return "01";

                default:
                    return null;
                }
            }
        }
        else if (type == typeof (PinEntryOrientation)) {
            if (value is PinEntryOrientation) {
                // The codes do not follow the angle: 0 is 00, 180 is 01, 270 is 02 and 90 is 03,
                // so the wire code cannot be derived from the angle or from the member order.
                switch ((PinEntryOrientation)value) {
                case PinEntryOrientation.ROTATION_0:
                    return "00";

                case PinEntryOrientation.ROTATION_90:
                    return "03";

                case PinEntryOrientation.ROTATION_180:
                    return "01";

                case PinEntryOrientation.ROTATION_270:
                    return "02";

                default:
                    return null;
                }
            }
        }

        // Reached when the requested type has no branch, when the value has the wrong runtime type
        // for its branch, or when a Byte[] request receives an element type it does not handle.
        return null;
    }

    /// <summary>
    /// BER-style length. Below 128 it is a single byte: 5 gives "05". From 128 up, a leading byte
    /// 0x80 plus the number of length bytes comes first: 200 gives "81C8" and 300 gives "82012C".
    /// </summary>
    internal static String EncodeLength (Int32 length) {
        // Padding to an even digit count comes first so the length is whole bytes: 500 is "1F4"
        // and becomes "01F4", two length bytes, which the prefix below marks as "82" to give
        // "8201F4".
        String hex = length.ToString ("X");
        while (hex.Length % 2 != 0) {
            hex = "0" + hex;
        }
        // Lengths 0 to 127 need no prefix: 0 gives "00" and 127 gives "7F". 128 is the first
        // length that gets a prefix and comes out as "8180".
        if (length < 128) {
            return hex;
        }
        else {
            // The prefix byte counts the length bytes that follow. It is computed after padding
            // the hex to an even number of digits.
            hex = (hex.Length / 2 | 128).ToString ("X") + hex;
        }

        return hex;
    }

    /// <summary>
    /// A null value is encoded as an empty field, i.e. the tag followed by "00". A null tag gives
    /// null.
    /// </summary>
    internal static String AppendLengthPrefixed (String tag, String value) {
        // Neither tag nor value is checked for hex. With tag "C1" and value "0102" the result is
        // "C1" + "02" + "0102"; with a null value it is "C1" + "00".
        if (tag == null) {
            return null;
        }
        if (value == null) {
            value = String.Empty;
        }
        // The length is in bytes, half the hex digit count.
        return tag + EncodeLength (value.Length / 2) + value;
    }

    /// <summary>
    /// Builds one TLV from a raw hex entry in the field map. The result code is OK with the TLV
    /// text, ERROR with a message, or NONE with empty text when an optional key is absent.
    /// </summary>
    internal static CommandResponse ReadField (Dictionary<String, String> fields, String key, String tag, Boolean optional, Boolean allowEmpty, Int32 length, AudioHost host) {
        // The response starts as NONE with empty text, which is exactly what an absent optional
        // key returns, so the caller can append the text without checking the code.
        CommandResponse response = new CommandResponse (CommandResponse.ResultCode.NONE, String.Empty);
        if (fields.ContainsKey (key)) {
            String value = fields[key];
            // With allowEmpty, a null or empty value is sent as a zero-length field. Without it,
            // an empty value fails IsValidHex and is reported as invalid.
            if (allowEmpty) {
                // HasValue treats null and "" alike, so with allowEmpty both become a zero-length
                // field, the tag followed by "00".
                if (HasValue (value)) {
                    if (!IsValidHex (value)) {
                        // The same message is built once for the log and again for the response,
                        // so the logged text and the text the caller sees agree; the key is
                        // appended at the end.
                        host.Log (LogLevel.ERROR_LOGIN, ReaderMessages.MessageText07 + StringTable.fns (-1170988880) + key);
                        response.SetCode (CommandResponse.ResultCode.ERROR);
                        response.SetText (ReaderMessages.MessageText07 + StringTable.fns (-1170988880) + key);
                        return response;
                    }
                }
                else {
                    value = String.Empty;
                }
                response.SetCode (CommandResponse.ResultCode.OK);
                // The length is counted in bytes as half the digit count, so value "0102" gives
                // the tag, then "02", then "0102".
                response.SetText (tag + EncodeLength (value.Length / 2) + value);
                return response;
            }
            else {
                // Without allowEmpty a null value also fails IsValidHex, so it is reported as an
                // invalid value rather than as a missing key.
                if (!IsValidHex (value)) {
                    host.Log (LogLevel.ERROR_LOGIN, ReaderMessages.MessageText07 + StringTable.fns (-1170988880) + key);
                    response.SetCode (CommandResponse.ResultCode.ERROR);
                    response.SetText (ReaderMessages.MessageText07 + StringTable.fns (-1170988880) + key);
                    return response;
                }

                response.SetCode (CommandResponse.ResultCode.OK);
                response.SetText (tag + EncodeLength (value.Length / 2) + value);
                return response;
            }
        }

        else {
            // Leaving an optional key out adds nothing to the command and is not an error.
            if (optional) {
                return response;
            }
            else {
                // For a required key that is absent, the message puts the key first and the
                // missing-value text after it, the reverse order of the invalid-value message.
                host.Log (LogLevel.ERROR_LOGIN, key + StringTable.fns (-1170988880) + ReaderMessages.MessageText06);
                response.SetCode (CommandResponse.ResultCode.ERROR);
                response.SetText (key + StringTable.fns (-1170988880) + ReaderMessages.MessageText06);
                return response;
            }
        }
    }

    /// <summary>
    /// Encodes one command field by tag and returns tag + length + value, or null if the value is
    /// out of range or of the wrong type. The tag decides both the type conversion and the size
    /// limits.
    /// </summary>
    internal static String EncodeField (Object value, String tag) {
        // hex stays null when a branch does not set it, and the null check at the end then returns
        // null; most branches also return null early when conversion fails.
        String hex = null;

        // Tag comparisons mix case-insensitive and ordinal checks, so some tags match in any
        // letter case and others only in the exact case of their ResourceKeys value.
        if (tag.Equals (ResourceKeys.LookupText136, StringComparison.OrdinalIgnoreCase)) {
            // Up to 2 bytes are allowed here: 65535 gives "FFFF" and passes, 65536 gives "10000",
            // five digits, and is rejected.
            hex = EncodeByType (value, typeof (int));
            if (hex != null) {
                // This field takes at most 2 bytes; larger numbers return null rather than being
                // cut.
                if (hex.Length > 4) {
                    return null;
                }
                while (hex.Length % 2 != 0) {
                    hex = "0" + hex;
                }
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText387) || tag.Equals (ResourceKeys.LookupText413) || tag.Equals (ResourceKeys.LookupText414) || tag.Equals (ResourceKeys.LookupText415)) {
            // These tags take any non-negative Int32 with no size limit, so the value is 1 to 4
            // bytes long: 70000 is "11170" and is sent as "011170", 3 bytes.
            hex = EncodeByType (value, typeof (int));
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText98) || tag.Equals (ResourceKeys.LookupText261) || tag.Equals (ResourceKeys.LookupText248) || tag.Equals (ResourceKeys.LookupText270) || tag.Equals (ResourceKeys.LookupText303) || tag.Equals (ResourceKeys.LookupText313) || tag.Equals (ResourceKeys.LookupText11) || tag.Equals (ResourceKeys.LookupText390) || tag.Equals (ResourceKeys.LookupText397)) {
            // 255 is "FF" and passes, while 256 becomes "0100", four digits, and returns null.
            hex = EncodeByType (value, typeof (int));
            if (hex != null) {
                // One-byte fields: 255 is the largest accepted value.
                if (hex.Length > 2) {
                    return null;
                }
                while (hex.Length % 2 != 0) {
                    hex = "0" + hex;
                }
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText88)) {
            // Mode codes come from the CheckCardMode switch in EncodeByType; a value that is not a
            // CheckCardMode, or an unlisted mode, gives null.
            hex = EncodeByType (value, typeof (CheckCardMode));
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText161) || tag.Equals (ResourceKeys.LookupText156) || tag.Equals (ResourceKeys.LookupText163) || tag.Equals (ResourceKeys.LookupText162) || tag.Equals (ResourceKeys.LookupText157) || tag.Equals (ResourceKeys.LookupText160) || tag.Equals (ResourceKeys.LookupText158) || tag.Equals (ResourceKeys.LookupText159) || tag.Equals (ResourceKeys.LookupText299) || tag.Equals (ResourceKeys.LookupText329) || tag.Equals (ResourceKeys.LookupText299)) {
            // These fields are 4 decimal digits, not hex: 42 becomes "0042" and 1234 stays "1234".
            // Values over 9999 are rejected.
            Int32 number;

            if (value is String) {
                try {
                    number = Int32.Parse ((String)value, CultureInfo.InvariantCulture);
                }
                catch (Exception) {
                    return null;
                }
            }
            else if (value is Int32) {
                number = (Int32)value;
            }
            else {
                return null;
            }

            if (number < 0) {
                return null;
            }

            // Concatenation formats the number in decimal, so each hex digit sent is a decimal
            // digit and the field reads as the number itself: 305 is sent as "0305", not as 0x131.
            hex = "" + number;
            while (hex.Length < 4) {
                hex = "0" + hex;
            }
            if (hex.Length > 4) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText96) || tag.Equals (ResourceKeys.LookupText106) || tag.Equals (ResourceKeys.LookupText37) || tag.Equals (ResourceKeys.LookupText227) || tag.Equals (ResourceKeys.LookupText186) || tag.Equals (ResourceKeys.LookupText25) || tag.Equals (ResourceKeys.LookupText190) || tag.Equals (ResourceKeys.LookupText188) || tag.Equals (ResourceKeys.LookupText185) || tag.Equals (ResourceKeys.LookupText189) || tag.Equals (ResourceKeys.LookupText191) || tag.Equals (ResourceKeys.LookupText195) || tag.Equals (ResourceKeys.LookupText196) || tag.Equals (ResourceKeys.LookupText197) || tag.Equals (ResourceKeys.LookupText153) || tag.Equals (ResourceKeys.LookupText103) || tag.Equals (ResourceKeys.LookupText102) || tag.Equals (ResourceKeys.LookupText217) || tag.Equals (ResourceKeys.LookupText223) || tag.Equals (ResourceKeys.LookupText226) || tag.Equals (ResourceKeys.LookupText216) || tag.Equals (ResourceKeys.LookupText247) || tag.Equals (ResourceKeys.LookupText222) || tag.Equals (ResourceKeys.LookupText250) || tag.Equals (ResourceKeys.LookupText258) || tag.Equals (ResourceKeys.LookupText271) || tag.Equals (ResourceKeys.LookupText272) || tag.Equals (ResourceKeys.LookupText305) || tag.Equals (ResourceKeys.LookupText306) || tag.Equals (ResourceKeys.LookupText307) || tag.Equals (ResourceKeys.LookupText309) || tag.Equals (ResourceKeys.LookupText330) || tag.Equals (ResourceKeys.LookupText406) || tag.Equals (ResourceKeys.LookupText445) || tag.Equals (ResourceKeys.LookupText446) || tag.Equals (ResourceKeys.LookupText386) || tag.Equals (ResourceKeys.LookupText388) || tag.Equals (ResourceKeys.LookupText417) || tag.Equals (ResourceKeys.LookupText422)) {
            // Hex text, byte arrays and single bytes are accepted through EncodeByType. Odd-length
            // text gains a leading zero, so "5" is sent as "05", but no maximum size is applied
            // for these tags.
            hex = EncodeByType (value, typeof (Byte[]));
            // An empty value is refused for these fields, so a zero-length TLV is never sent for
            // them.
            if (hex == null || hex.Length == 0) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText105, StringComparison.OrdinalIgnoreCase)) {
            hex = EncodeByType (value, typeof (EmvOption));
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText112, StringComparison.OrdinalIgnoreCase)) {
            // Expects exactly 8 characters of '0' and '1'. Each one becomes a whole byte, so
            // "10100000" is sent as the 8 bytes "0100010000000000", not as a single bitmask byte.
            if (value is String) {
                String text = (String)value;

                // The pattern is anchored at both ends, so 9 characters, 7 characters or any space
                // or other digit inside the text fail the match and return null.
                if (!Regex.Match (text, "^(1|0){8}$").Success) {
                    return null;
                }
                MemoryStream stream = new MemoryStream ();
                try {
                    for (Int32 index = 0; index < text.Length; index++) {
                        // Each character is parsed alone into one byte, so '1' becomes 0x01 and
                        // '0' becomes 0x00, in the order they appear.
                        stream.WriteByte (Byte.Parse (text.Substring (index, 1), CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception) {
                    return null;
                }

                // A byte array passes through EncodeByType unchanged, so the 8 bytes give 16 hex
                // digits.
                hex = EncodeByType (stream.ToArray (), typeof (Byte[]));
                if (hex == null) {
                    return null;
                }
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText76, StringComparison.OrdinalIgnoreCase)) {
            if (value is String) {
                String text = (String)value;

                // Exactly 8 ASCII letters or digits, sent as their UTF-8 bytes (8 bytes).
                if (!Regex.Match (text, "^(([a-z]|[A-Z]|[0-9]){8})$").Success) {
                    return null;
                }

                // Each ASCII letter or digit is one UTF-8 byte, so "Ab12Cd34" gives
                // "4162313243643334", 16 digits and 8 bytes.
                hex = BytesToHex (Encoding.UTF8.GetBytes (text));
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText78, StringComparison.OrdinalIgnoreCase)) {
            if (value is String) {
                String text = (String)value;
                // Exactly 12 decimal digits, read in pairs as decimal numbers, each stored as one
                // byte. "120000000099" gives bytes 12,0,0,0,0,99, hex "0C0000000063". A non-digit
                // makes Byte.Parse throw, which returns null.
                if (text.Length != 12) {
                    return null;
                }

                Byte[] bytes;
                try {
                    bytes = new Byte[text.Length / 2];
                    // With a step of 2 and a limit of text.Length - 1, the loop visits indexes 0,
                    // 2, 4, 6, 8 and 10, six pairs. Two decimal digits are at most 99, so
                    // Byte.Parse cannot overflow here.
                    for (Int32 index = 0; index < text.Length - 1; index += 2) {
                        bytes[index / 2] = (Byte)(Byte.Parse (text.Substring (index, 2), CultureInfo.InvariantCulture) & 0xFF);
                    }
                }
                catch (Exception) {
                    return null;
                }

                hex = BytesToHex (bytes);
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText137, StringComparison.OrdinalIgnoreCase)) {
            // No emptiness or size check here: an empty byte array gives "" and is sent as a
            // zero-length field, while empty or invalid hex text gives null.
            hex = EncodeByType (value, typeof (Byte[]));
        }
        else if (tag.Equals (ResourceKeys.LookupText120, StringComparison.OrdinalIgnoreCase)) {
            // Each element adds one byte from the character table in EncodeByType; a null, empty
            // or wrongly typed array gives null and the field is dropped.
            hex = EncodeByType (value, typeof (CurrencyCharacterInfo[]));
        }
        else if (tag.Equals (ResourceKeys.LookupText404)) {
            // Same conversion as the tag above but matched by ordinal, case-sensitive comparison,
            // with no length limit.
            hex = EncodeByType (value, typeof (Byte[]));
        }
        else if (tag.Equals (ResourceKeys.LookupText7, StringComparison.OrdinalIgnoreCase)) {
            // The currency code is padded to 4 hex digits and must be a key of TagTypes.
            String code = EncodeByType (value, typeof (Byte[]));
            if (code == null) {
                return null;
            }
            // After the left pad, "978" becomes "0978" and "5" becomes "0005". The TagTypes lookup
            // below is exact, so a code in the other letter case from the table keys is not found
            // and the method returns null.
            while (code.Length < 4) {
                code = "0" + code;
            }

            if (code.Length > 4) {
                return null;
            }
            Int32 decimals;
            if (TagTypes.ContainsKey (code)) {
                decimals = TagTypes [code];
            }
            else {
                return null;
            }
            // The currency TLV is built here with its own tag and the padded code, which is always
            // 4 digits, so its length part is always "02".
            String currencyField = ResourceKeys.LookupText7 + EncodeLength (code.Length / 2) + code;

            // decimals comes from TagTypes, which holds only 0, 2 or 3, so the exponent value is a
            // single byte such as "02".
            hex = EncodeByType (decimals, typeof (Int32));
            // Returns two TLVs at once: the currency field followed by its exponent field, with
            // the exponent taken from TagTypes. This return skips the common tag/length wrapping
            // at the end.
            return currencyField + ResourceKeys.LookupText11 + EncodeLength (hex.Length / 2) + hex;
        }
        else if (tag.Equals (ResourceKeys.LookupText125, StringComparison.OrdinalIgnoreCase)) {
            // Any non-negative number up to 0xFFFF is left-padded to exactly 4 digits: 10 gives
            // "000A" and 300 gives "012C"; 65536 is five digits and returns null.
            hex = EncodeByType (value, typeof (Int32));
            if (hex != null) {
                while (hex.Length < 4) {
                    hex = "0" + hex;
                }
                if (hex.Length > 4) {
                    return null;
                }
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText107, StringComparison.OrdinalIgnoreCase) || tag.Equals (ResourceKeys.LookupText108, StringComparison.OrdinalIgnoreCase)) {
            // true gives "01" and false "00"; text other than "true" or "false" gives null and the
            // field is dropped.
            hex = EncodeByType (value, typeof (Boolean));
        }
        else if (tag.Equals (ResourceKeys.LookupText267, StringComparison.OrdinalIgnoreCase)) {
            hex = EncodeByType (value, typeof (Boolean));
            if (hex != null) {
                // This flag is sent inverted: true becomes "00" and false becomes "01".
                if (hex.Equals ("00", StringComparison.OrdinalIgnoreCase)) {
                    hex = "01";
                }
                else {
                    hex = "00";
                }
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText192, StringComparison.OrdinalIgnoreCase) || tag.Equals (ResourceKeys.LookupText193, StringComparison.OrdinalIgnoreCase) || tag.Equals (ResourceKeys.LookupText194, StringComparison.OrdinalIgnoreCase)) {
            String[] parts;
            // The parts are joined as given, with no hex or length check.
            if (value is String[]) {
                parts = (String[])value;
            }
            else {
                return null;
            }

            String joined = String.Empty;
            for (Int32 index = 0; index < parts.Length; index++) {
                // Concatenation in array order; a null element adds nothing, and an empty array
                // gives "", which is not null and so produces a zero-length field.
                joined += parts[index];
            }

            hex = joined;
        }
        else if (tag.Equals (ResourceKeys.LookupText17, StringComparison.OrdinalIgnoreCase) || tag.Equals (ResourceKeys.LookupText351) || tag.Equals (ResourceKeys.LookupText352) || tag.Equals (ResourceKeys.LookupText353)) {
            String amountText = "";

            // Amounts allow up to 10 integer digits and 2 decimals, with ',' treated as '.'. An
            // empty string counts as 0.
            if (value is Single || value is Double || value is Int16 || value is Int32 || value is Int64 || value is String) {
                // A Double is formatted through its default ToString, which can use exponent
                // notation: 0.00001 becomes "1E-05", which fails the pattern below and returns
                // null.
                amountText = "" + value;
                amountText = amountText.Replace (',', '.');

                if (amountText.Equals (String.Empty, StringComparison.OrdinalIgnoreCase)) {
                    amountText = "0";
                }

                Int32 decimals = 2;
                String pattern = String.Empty;
                // With decimals fixed at 2, the pattern allows up to ten digits, an optional dot
                // and up to two digits. It has no place for a sign, so text with a minus fails
                // here before parsing.
                pattern = "^(\\d{0," + (12 - decimals) + "})(\\.{0,1})(\\d{0," + decimals + "})$";
                if (!Regex.Match (amountText, pattern).Success) {
                    return null;
                }
                // The invariant culture reads '.' as the decimal point, which is why ',' was
                // replaced with '.' earlier; without that, "12,50" would not match the pattern.
                Double amount = Double.Parse (amountText, CultureInfo.InvariantCulture);

                if (tag.Equals (ResourceKeys.LookupText17) || tag.Equals (ResourceKeys.LookupText351) || tag.Equals (ResourceKeys.LookupText352) || tag.Equals (ResourceKeys.LookupText353)) {
                    if (amount < 0) {
                        return null;
                    }
                }
                else {
                    if (amount <= 0) {
                        return null;
                    }
                }

                Int32 dotIndex = amountText.IndexOf ('.');
                String integerPart = String.Empty;
                String fractionPart = String.Empty;
                // The text is split at the dot instead of formatting the parsed Double, so the
                // digits are copied exactly with no rounding: "0.1" becomes "000000000010".
                if (dotIndex != -1) {
                    integerPart = amountText.Substring (0, dotIndex);
                    fractionPart = amountText.Substring (dotIndex + 1);
                }
                else {
                    integerPart = amountText;
                }
                // The integer part is left-padded to 10 digits and the fraction right-padded to 2,
                // giving 12 digits (6 bytes). "12.5" becomes "000000001250".
                while (integerPart.Length < 12 - decimals) {
                    integerPart = "0" + integerPart;
                }
                while (fractionPart.Length < decimals) {
                    fractionPart += "0";
                }
                hex = integerPart + fractionPart;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText151, StringComparison.OrdinalIgnoreCase)) {
            // An unlisted KeyType leaves hex null, so the field is dropped (null is returned).
            if (value is KeyType) {
                // The codes do not follow the member order: TEK is 00, TAK 01 and TPK 02. A
                // KeyType not listed here skips every case and leaves hex null.
                switch ((KeyType)value) {
                case KeyType.TAK:
                    hex = "01";
                    break;

                case KeyType.TEK:
                    hex = "00";
                    break;

                case KeyType.TPK:
                    hex = "02";
                    break;
                }
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText246)) {
            // READ_1ST maps to 00 and READ_NEXT to 01 in EncodeByType; any other value returns
            // null.
            hex = EncodeByType (value, typeof (ReadNdefRecord));
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText428) || tag.Equals (ResourceKeys.LookupText300)) {
            // One byte at most: 255 gives "FF" and passes, while 256 gives "0100" and is rejected.
            hex = EncodeByType (value, typeof (Int32));
            if (hex != null) {
                if (hex.Length > 2) {
                    return null;
                }
                while (hex.Length % 2 != 0) {
                    hex = "0" + hex;
                }
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText251) || tag.Equals (ResourceKeys.LookupText252) || tag.Equals (ResourceKeys.LookupText254) || tag.Equals (ResourceKeys.LookupText257)) {
            // Text "1" becomes "01" through the odd-length pad and passes; "123" becomes "0123",
            // four digits, and returns null.
            hex = EncodeByType (value, typeof (Byte[]));
            // A single byte at most; longer hex is rejected, not cut.
            if (hex == null || hex.Length > 2) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText253, StringComparison.OrdinalIgnoreCase) || tag.Equals (ResourceKeys.LookupText255, StringComparison.OrdinalIgnoreCase) || tag.Equals (ResourceKeys.LookupText256, StringComparison.OrdinalIgnoreCase)) {
            hex = EncodeByType (value, typeof (Byte[]));
            if (hex != null) {
                // Exactly 3 bytes are sent; shorter values are left-padded with zeros, longer ones
                // are rejected.
                if (hex.Length > 6) {
                    return null;
                }
                // A shorter value is padded on the left, unlike the currency-symbol case in
                // EncodeByType, which pads on the right: "0A0B" becomes "000A0B".
                while (hex.Length < 6) {
                    hex = "0" + hex;
                }
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText304)) {
            // LED codes come from EncodeByType, 00 to 03; anything else returns null.
            hex = EncodeByType (value, typeof (LEDMode));
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText308)) {
            // Terminal mode codes come from EncodeByType, 00 to 03; anything else returns null.
            hex = EncodeByType (value, typeof (VASTerminalMode));
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText311) || tag.Equals (ResourceKeys.LookupText310) || tag.Equals (ResourceKeys.LookupText328)) {
            // A non-string value throws InvalidCastException here; null gives an empty value and a
            // zero-length field.
            hex = Utf8StringToHex ((String)value);
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText312)) {
            // URL maps to 00 and FULL to 01 in EncodeByType; other values return null.
            hex = EncodeByType (value, typeof (ClassicDesktop.VASProtocolMode));
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText326)) {
            // The amount input codes come from EncodeByType, where they are assigned by name and
            // not by member order.
            hex = EncodeByType (value, typeof (AmountInputType));
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText331)) {
            // Prompt option codes 00 to 02 come from EncodeByType; other values return null.
            hex = EncodeByType (value, typeof (DisplayPromptOption));
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText405)) {
            // Icon codes 00 to 02 come from EncodeByType; other values return null.
            hex = EncodeByType (value, typeof (DisplayPromptIcon));
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText407)) {
            // Tone codes 00 and 01 come from EncodeByType; other values return null.
            hex = EncodeByType (value, typeof (ClassicDesktop.DisplayPromptTone));
            if (hex == null) {
                return null;
            }
        }
        else if (tag.Equals (ResourceKeys.LookupText357)) {
            // These two tags are recognised but always give null, so a caller never gets a field
            // for them from this method.
            return null;
        }
        else if (tag.Equals (ResourceKeys.LookupText358)) {
            return null;
        }
        else if (tag.Equals (ResourceKeys.LookupText359)) {
            // Orientation codes come from EncodeByType, where they do not follow the angle order.
            hex = EncodeByType (value, typeof (PinEntryOrientation));
            if (hex == null) {
                return null;
            }
        }

        // Tags that match no branch, and branches that leave hex null, both end here with null.
        if (hex != null) {
            // The length counts bytes as half the digit count: hex "0100" gives the tag, then
            // "02", then "0100".
            return tag + EncodeLength (hex.Length / 2) + hex;
        }
        return null;
    }

    /// <summary>
    /// Encodes a single amount TLV, taking its number of decimals from the exponent or from
    /// TagTypes. On failure errorCode[0] gets 2 (missing or empty currency), 4 (exponent not a
    /// number), 5 (exponent outside 0..3) or 6 (bad amount format). Other failures return null and
    /// leave the code at 0.
    /// </summary>
    internal static String FormatAmountField (Object amount, String tag, Object currencyCode, Object exponent, Int32[] errorCode) {
        // errorCode is optional: a null or empty array simply receives no code, and every failure
        // below repeats the same guard before writing slot 0.
        if (errorCode != null && errorCode.Length >= 1) {
            errorCode[0] = 0; // default - OK
        }

        if (currencyCode == null) {
            if (errorCode != null && errorCode.Length >= 1) {
                errorCode[0] = 2;
            }
            return null;
        }

        String amountText, currency;
        Int32 decimals;
        String fractionPart;
        Int32 parsedExponent;
        String integerPart;
        String digits = null;

        // Only these tags are formatted; any other tag returns null with errorCode 0.
        if (tag.Equals (ResourceKeys.LookupText17)
            || tag.Equals (ResourceKeys.LookupText348)
            || tag.Equals (ResourceKeys.LookupText349)
            || tag.Equals (ResourceKeys.LookupText350)
            || tag.Equals (ResourceKeys.LookupText354)
            || tag.Equals (ResourceKeys.LookupText355)
            || tag.Equals (ResourceKeys.LookupText356)
           ) {

            amountText = String.Empty;
            // Any other amount type, including null, leaves digits null, so the method returns
            // null with the code still 0.
            if (amount is Single || amount is Double || amount is Int16 || amount is Int32 || amount is Int64 || amount is String) {
                amountText = "" + amount;
                amountText = amountText.Replace (',', '.');

                currency = "";
                if (currencyCode is String || currencyCode is Byte[]) {
                    if (currencyCode is String) {
                        currency = (String)currencyCode;
                    }
                    else if (currencyCode is Byte[]) {
                        currency = BytesToHex ((Byte[])currencyCode);
                    }
                    else {
                        if (errorCode != null && errorCode.Length >= 1) {
                            errorCode[0] = 2;
                        }
                        return null;
                    }
                    // An empty byte array is converted to "" as well, so both an empty string and
                    // an empty array report code 2.
                    if (currency.Equals (String.Empty)) {
                        if (errorCode != null && errorCode.Length >= 1) {
                            errorCode[0] = 2;
                        }
                        return null;
                    }
                    // The currency must be at most 4 hex digits and is left-padded to exactly 4,
                    // e.g. "978" becomes "0978".
                    while (currency.Length > 4) {
                        return null;
                    }
                    while (currency.Length < 4) {
                        currency = "0" + currency;
                    }
                    // After padding the code must still be valid hex: "0G12" fails here and
                    // returns null with code 0.
                    if (!IsValidHex (currency)) {
                        return null;
                    }
                }
                else {
                    return null;
                }

                if (amountText.Equals (String.Empty)) {
                    amountText = "0";
                }

                parsedExponent = -1;
                // With no exponent, the decimals come from the currency table, and a currency not
                // in the table returns null.
                if (exponent == null) {
                    // The lookup uses the padded text as is, so currency "978" is looked up as
                    // "0978", and a code missing from the table returns null with code 0.
                    if (TagTypes.ContainsKey (currency)) {
                        decimals = TagTypes [currency];
                    }
                    else {
                        return null;
                    }
                }
                else {
                    try {
                        if (exponent is String) {
                            // Any exception thrown by IntegerParser.ParseInt for the text is
                            // caught below and reported as code 4.
                            parsedExponent = IntegerParser.ParseInt ((String)exponent);
                        }
                        else if (exponent is Int32) {
                            parsedExponent = (Int32)exponent;
                        }
                        else {
                            if (errorCode != null && errorCode.Length >= 1) {
                                errorCode[0] = 4;
                            }
                            return null;
                        }
                        // Only 0 to 3 decimals are supported.
                        if (parsedExponent < 0 || parsedExponent > 3) {
                            if (errorCode != null && errorCode.Length >= 1) {
                                errorCode[0] = 5;
                            }
                            return null;
                        }
                        decimals = parsedExponent;
                    }
                    catch (Exception) {
                        if (errorCode != null && errorCode.Length >= 1) {
                            errorCode[0] = 4;
                        }
                        return null;
                    }
                }

                String pattern = String.Empty;
                // The amount is always 12 digits in total, so more decimals leave fewer integer
                // digits: with 3 decimals up to 9 integer digits are allowed. With 0 decimals no
                // dot is allowed at all.
                if (decimals > 0) {
                    // The allowed integer digits shrink as decimals grow: 2 decimals allow up to
                    // ten integer digits and 3 decimals up to nine. "12.345" with 2 decimals has
                    // too many fraction digits, fails and sets code 6 rather than being rounded.
                    pattern = "^(\\d{0," + (12 - decimals) + "})(\\.{0,1})(\\d{0," + decimals + "})\\d{0}$";
                }
                else {
                    // With 0 decimals "12.5" fails and sets code 6, while "12" passes and becomes
                    // "000000000012".
                    pattern = "^(\\d{0,12})\\d{0}$";
                }
                if (!Regex.Match (amountText, pattern).Success) {
                    if (errorCode != null && errorCode.Length >= 1) {
                        errorCode[0] = 6;
                    }
                    return null;
                }
                if (NumberParser.ParseDouble (amountText) < 0) {
                    return null;
                }

                Int32 dotIndex = amountText.IndexOf ('.');
                integerPart = String.Empty;
                fractionPart = String.Empty;
                if (dotIndex != -1) {
                    integerPart = amountText.Substring (0, dotIndex);
                    fractionPart = amountText.Substring (dotIndex + 1);
                }
                else {
                    integerPart = amountText;
                }
                // With 3 decimals, "5.1" becomes "000000005" + "100" = "000000005100".
                while (integerPart.Length < 12 - decimals) {
                    integerPart = "0" + integerPart;
                }
                while (fractionPart.Length < decimals) {
                    fractionPart += "0";
                }
                digits = integerPart + fractionPart;
            }
        }

        if (digits != null) {
            // digits is always 12 characters here, integer part plus fraction part, so the length
            // part is "06" and the value is 6 bytes.
            return tag + EncodeLength (digits.Length / 2) + digits;
        }
        return null;
    }

    /// <summary>
    /// Builds amount, cashback, currency, exponent and transaction-type TLVs, in that order.
    /// Besides the codes used by FormatAmountField, errorCode[0] is set to 1 (cashback on a type
    /// that does not allow it), 3 (missing type) or 7 (bad cashback format).
    /// </summary>
    internal static String BuildTransactionData (Object amount, Object cashbackAmount, Object currencyCode, Object transactionType, Int32[] errorCode, Object exponent) {
        if (errorCode != null && errorCode.Length >= 1) {
            errorCode[0] = 0; // default - OK
        }

        // When both are null only code 2 is set, because the currency test runs first.
        if (currencyCode == null || transactionType == null) {
            if (currencyCode == null) {
                if (errorCode != null && errorCode.Length >= 1) {
                    errorCode[0] = 2;
                }
            }
            else if (transactionType == null) {
                if (errorCode != null && errorCode.Length >= 1) {
                    errorCode[0] = 3;
                }
            }
            return null;
        }

        TransactionType2 type;
        String amountText = String.Empty;
        // A null amount or cashback is treated as 0. A non-numeric type returns null.
        if (amount != null) {
            if (amount is Single || amount is Double || amount is Int16 || amount is Int32 || amount is Int64 || amount is String) {
                amountText = "" + amount;
                amountText = amountText.Replace (',', '.');
            }
            else {
                return null;
            }
        }

        String cashbackText = String.Empty;
        if (cashbackAmount != null) {
            if (cashbackAmount is Single || cashbackAmount is Double || cashbackAmount is Int16 || cashbackAmount is Int32 || cashbackAmount is Int64 || cashbackAmount is String) {
                cashbackText = "" + cashbackAmount;
                cashbackText = cashbackText.Replace (',', '.');
            }
            else {
                return null;
            }
        }

        String currency = "";
        // The currency is normalised exactly as in FormatAmountField: a byte array is turned into
        // uppercase hex, the text is padded on the left to 4 digits, and more than 4 digits or
        // non-hex text returns null.
        if (currencyCode is String || currencyCode is Byte[]) {
            if (currencyCode is String) {
                currency = (String)currencyCode;
            }
            else if (currencyCode is Byte[]) {
                currency = BytesToHex ((Byte[])currencyCode);
            }
            else {
                if (errorCode != null && errorCode.Length >= 1) {
                    errorCode[0] = 2;
                }
                return null;
            }
            if (currency.Equals (String.Empty)) {
                if (errorCode != null && errorCode.Length >= 1) {
                    errorCode[0] = 2;
                }
                return null;
            }
            while (currency.Length > 4) {
                return null;
            }
            while (currency.Length < 4) {
                currency = "0" + currency;
            }
            if (!IsValidHex (currency)) {
                return null;
            }
        }
        else {
            return null;
        }

        // The type is checked after the currency, so a bad currency is reported before a
        // transaction type object of the wrong class, which itself returns null with code 0.
        if (transactionType is TransactionType2) {
            type = (TransactionType2)transactionType;
        }
        else {
            return null;
        }

        if (amountText.Equals (String.Empty, StringComparison.OrdinalIgnoreCase)) {
            amountText = "0";
        }
        if (cashbackText.Equals (String.Empty, StringComparison.OrdinalIgnoreCase)) {
            cashbackText = "0";
        }

        Int32 decimals;
        Int32 parsedExponent = -1;
        // Both amount and cashback use this one decimal count, whether it comes from the table or
        // from the exponent argument.
        if (exponent == null) {
            if (TagTypes.ContainsKey (currency)) {
                decimals = TagTypes [currency];
            }
            else {
                return null;
            }
        }
        else {
            try {
                if (exponent is String) {
                    // Here the text is converted with Convert.ToInt32, which throws
                    // FormatException or OverflowException on bad text; both are caught below and
                    // reported as code 4.
                    parsedExponent = Convert.ToInt32 ((String)exponent);
                }
                else if (exponent is Int32) {
                    parsedExponent = (Int32)exponent;
                }
                else {
                    if (errorCode != null && errorCode.Length >= 1) {
                        errorCode[0] = 4;
                    }
                    return null;
                }
                if (parsedExponent < 0 || parsedExponent > 3) {
                    if (errorCode != null && errorCode.Length >= 1) {
                        errorCode[0] = 5;
                    }
                    return null;
                }
                decimals = parsedExponent;
            }
            catch (Exception) {
                if (errorCode != null && errorCode.Length >= 1) {
                    errorCode[0] = 4;
                }
                return null;
            }
        }

        String pattern = String.Empty;
        // The same pattern checks both the amount and, below, the cashback, so neither may carry
        // more decimals than the currency allows.
        if (decimals > 0) {
            pattern = "^(\\d{0," + (12 - decimals) + "})(\\.{0,1})(\\d{0," + decimals + "})\\d{0}$";
        }
        else {
            pattern = "^(\\d{0,12})\\d{0}$";
        }
        if (!Regex.Match (amountText, pattern).Success) {
            if (errorCode != null && errorCode.Length >= 1) {
                errorCode[0] = 6;
            }
            return null;
        }
        // Cashback must follow the same digit pattern as the amount, so it uses the same number of
        // decimals.
        if (!Regex.Match (cashbackText, pattern).Success) {
            if (errorCode != null && errorCode.Length >= 1) {
                errorCode[0] = 7;
            }
            return null;
        }
        Double cashbackValue;

        Double amountValue = Double.Parse (amountText, CultureInfo.InvariantCulture);
        cashbackValue = Double.Parse (cashbackText, CultureInfo.InvariantCulture);

        // These types must have zero cashback; any positive cashback is refused with code 1.
        if (type == TransactionType2.REFUND_PURCHASE_RETURN
            || type == TransactionType2.SERVICES
            || type == TransactionType2.TRANSFER
            || type == TransactionType2.PAYMENT
            || type == TransactionType2.REFUND
            || type == TransactionType2.CASH
           ) {
            // For these six types the cashback must be zero; a positive value sets code 1, while a
            // cashback of zero or text such as "0.00" passes.
            if (amountValue < 0) {
                return null;
            }
            if (cashbackValue > 0) {
                if (errorCode != null && errorCode.Length >= 1) {
                    errorCode[0] = 1;
                }
                return null;
            }
        }
        else if (type == TransactionType2.CASHBACK) {
            // Only CASHBACK reaches this test. Its cashback text has already passed the digit-only
            // pattern.
            if (cashbackValue < 0) {
                return null;
            }
        }

        // Types outside the six above and CASHBACK, such as INQUIRY, VOID and REVERSAL, pass
        // without any value test, and their cashback field is still sent.
        String hex = String.Empty;
        Int32 dotIndex = amountText.IndexOf ('.');
        String integerPart = String.Empty;
        String fractionPart = String.Empty;
        if (dotIndex != -1) {
            integerPart = amountText.Substring (0, dotIndex);
            fractionPart = amountText.Substring (dotIndex + 1);
        }
        else {
            integerPart = amountText;
        }
        while (integerPart.Length < 12 - decimals) {
            integerPart = "0" + integerPart;
        }
        while (fractionPart.Length < decimals) {
            fractionPart += "0";
        }
        amountText = integerPart + fractionPart;

        // Both amount values are padded to exactly 12 digits with the same decimals, so each
        // carries the length part "06".
        hex = hex + ResourceKeys.LookupText17 + EncodeLength (amountText.Length / 2) + amountText;
        dotIndex = cashbackText.IndexOf ('.');
        integerPart = String.Empty;
        fractionPart = String.Empty;
        if (dotIndex != -1) {
            integerPart = cashbackText.Substring (0, dotIndex);
            fractionPart = cashbackText.Substring (dotIndex + 1);
        }
        else {
            integerPart = cashbackText;
        }
        while (integerPart.Length < 12 - decimals) {
            integerPart = "0" + integerPart;
        }
        while (fractionPart.Length < decimals) {
            fractionPart += "0";
        }
        cashbackText = integerPart + fractionPart;
        hex = hex + ResourceKeys.LookupText19 + EncodeLength (cashbackText.Length / 2) + cashbackText;

        // currency is exactly 4 hex digits after the padding above, so this TLV always has length
        // "02".
        hex = hex + ResourceKeys.LookupText7 + EncodeLength (currency.Length / 2) + currency;

        // The exponent field carries the explicit exponent when one was given, otherwise the table
        // value. In both cases it matches the decimals used to pad the amounts.
        String field = EncodeByType (decimals, typeof (Int32));
        if (parsedExponent >= 0) {
            field = EncodeByType (parsedExponent, typeof (Int32));
        }
        hex = hex + ResourceKeys.LookupText11 + EncodeLength (field.Length / 2) + field;

        if (type == TransactionType2.REFUND_PURCHASE_RETURN) {
            field = "04";
        }
        else if (type == TransactionType2.SERVICES) {
            field = StringTable.fns (-1170957901);
        }
        else if (type == TransactionType2.CASHBACK) {
            field = "02";
        }
        else if (type == TransactionType2.INQUIRY) {
            field = "06";
        }
        else if (type == TransactionType2.TRANSFER) {
            field = StringTable.fns (-1170956046);
        }
        else if (type == TransactionType2.PAYMENT) {
            field = StringTable.fns (-1170933768);
        }
        else if (type == TransactionType2.REFUND) {
            field = StringTable.fns (-1170933773);
        }
        else if (type == TransactionType2.CASH) {
            field = StringTable.fns (-1170934774);
        }
        else if (type == TransactionType2.VOID) {
            field = StringTable.fns (-1170950555);
        }
        else if (type == TransactionType2.REVERSAL) {
            field = StringTable.fns (-1170934779);
        }
        else {
            // A type with no code listed above sends an empty type field, the tag followed by
            // "00".
            field = String.Empty;
        }

        hex = hex + ResourceKeys.LookupText13 + EncodeLength (field.Length / 2) + field;

        return hex;
    }

    /// <summary>
    /// Same amount validation as FormatAmountField, but the amount is written under its own tag.
    /// The currency and exponent TLVs are added only when includeCurrency is set.
    /// </summary>
    internal static String BuildTagString (Object amount, Object currencyCode, Int32[] errorCode, Object exponent, Boolean includeCurrency) {
        if (errorCode != null && errorCode.Length >= 1) {
            errorCode[0] = 0; // default - OK
        }

        if (currencyCode == null) {
            if (currencyCode == null) {
                if (errorCode != null && errorCode.Length >= 1) {
                    errorCode[0] = 2;
                }
            }
            return null;
        }

        String amountText = String.Empty;
        // A null amount stays empty and becomes "0" below, so it is encoded as twelve zeros.
        if (amount != null) {
            if (amount is Single || amount is Double || amount is Int16 || amount is Int32 || amount is Int64 || amount is String) {
                amountText = "" + amount;
                amountText = amountText.Replace (',', '.');
            }
            else {
                return null;
            }
        }

        String currency = "";
        if (currencyCode is String || currencyCode is Byte[]) {
            if (currencyCode is String) {
                currency = (String)currencyCode;
            }
            else if (currencyCode is Byte[]) {
                currency = BytesToHex ((Byte[])currencyCode);
            }
            else {
                if (errorCode != null && errorCode.Length >= 1) {
                    errorCode[0] = 2;
                }
                return null;
            }
            if (currency.Equals (String.Empty)) {
                if (errorCode != null && errorCode.Length >= 1) {
                    errorCode[0] = 2;
                }
                return null;
            }
            while (currency.Length > 4) {
                return null;
            }
            while (currency.Length < 4) {
                currency = "0" + currency;
            }
            if (!IsValidHex (currency)) {
                return null;
            }
        }
        else {
            return null;
        }

        if (amountText.Equals (String.Empty)) {
            amountText = "0";
        }

        Int32 decimals;
        Int32 parsedExponent = -1;
        if (exponent == null) {
            if (TagTypes.ContainsKey (currency)) {
                decimals = TagTypes [currency];
            }
            else {
                return null;
            }
        }
        else {
            try {
                if (exponent is String) {
                    parsedExponent = IntegerParser.ParseInt ((String)exponent);
                }
                else if (exponent is Int32) {
                    parsedExponent = (Int32)exponent;
                }
                else {
                    if (errorCode != null && errorCode.Length >= 1) {
                        errorCode[0] = 4;
                    }
                    return null;
                }
                if (parsedExponent < 0 || parsedExponent > 3) {
                    if (errorCode != null && errorCode.Length >= 1) {
                        errorCode[0] = 5;
                    }
                    return null;
                }
                decimals = parsedExponent;
            }
            catch (Exception) {
                if (errorCode != null && errorCode.Length >= 1) {
                    errorCode[0] = 4;
                }
                return null;
            }
        }

        String pattern = String.Empty;
        if (decimals > 0) {
            pattern = "^(\\d{0," + (12 - decimals) + "})(\\.{0,1})(\\d{0," + decimals + "})\\d{0}$";
        }
        else {
            pattern = "^(\\d{0,12})\\d{0}$";
        }
        if (!Regex.Match (amountText, pattern).Success) {
            if (errorCode != null && errorCode.Length >= 1) {
                errorCode[0] = 6;
            }
            return null;
        }
        if (NumberParser.ParseDouble (amountText) < 0) {
            return null;
        }

        String result = String.Empty;
        Int32 dotIndex = amountText.IndexOf ('.');
        String integerPart = String.Empty;
        String fractionPart = String.Empty;
        if (dotIndex != -1) {
            integerPart = amountText.Substring (0, dotIndex);
            fractionPart = amountText.Substring (dotIndex + 1);
        }
        else {
            integerPart = amountText;
        }
        while (integerPart.Length < 12 - decimals) {
            integerPart = "0" + integerPart;
        }
        while (fractionPart.Length < decimals) {
            fractionPart += "0";
        }
        amountText = integerPart + fractionPart;

        // Only this amount TLV is always emitted; unlike BuildTransactionData no cashback or
        // transaction type is added.
        result = result + ResourceKeys.LookupText327 + EncodeLength (amountText.Length / 2) + amountText;

        // With includeCurrency the currency and exponent TLVs follow in the same form as in
        // BuildTransactionData; without it the caller gets the amount TLV alone.
        if (includeCurrency) {
            result = result + ResourceKeys.LookupText7 + EncodeLength (currency.Length / 2) + currency;

            String field = EncodeByType (decimals, typeof (Int32));
            if (parsedExponent >= 0) {
                field = EncodeByType (parsedExponent, typeof (Int32));
            }
            result = result + ResourceKeys.LookupText11 + EncodeLength (field.Length / 2) + field;
        }

        return result;
    }

    /// <summary>
    /// Four one-byte values in a fixed order: method, key source, padding, key index. A null
    /// argument sends "00" in its place; an argument of the wrong type returns null.
    /// </summary>
    internal static String EncodeEncryptionParams (Object method, Object keySource, Object padding, Object keyIndex) {
        String hex = String.Empty;

        if (method != null) {
            // GetType() == compares exact runtime types, so a boxed EncryptionMethod passes and
            // any other type, such as an Int32 with the same numeric value, returns null at once.
            if (method.GetType () == typeof (EncryptionMethod)) {
                // An EncryptionMethod value not listed in this switch appends nothing, so the
                // value is one byte shorter and the other bytes move up one place.
                switch ((EncryptionMethod)method) {
                case EncryptionMethod.AES_CBC:
                    hex += "04";
                    break;

                case EncryptionMethod.AES_ECB:
                    hex += "03";
                    break;

                case EncryptionMethod.AES_CMAC:
                    hex += "08";
                    break;

                case EncryptionMethod.MAC_ANSI_X9_19:
                    hex += "06";
                    break;

                case EncryptionMethod.MAC_ANSI_X9_9:
                    hex += "05";
                    break;

                case EncryptionMethod.MAC_METHOD_1:
                    hex += "07";
                    break;

                case EncryptionMethod.MAC_METHOD_2:
                    hex += StringTable.fns (-1170957901);
                    break;

                case EncryptionMethod.TDES_CBC:
                    hex += "02";
                    break;

                case EncryptionMethod.TDES_ECB:
                    hex += "01";
                    break;
                }
            }
            else {
                return null;
            }
        }
        else {
            hex += "00";
        }

        if (keySource != null) {
            if (keySource.GetType () == typeof (EncryptionKeySource)) {
                // As with the method byte, a key source not listed in the switch appends nothing.
                switch ((EncryptionKeySource)keySource) {
                case EncryptionKeySource.BOTH:
                    hex += "03";
                    break;

                case EncryptionKeySource.BY_DEVICE_16_BYTES_RANDOM_NUMBER:
                    hex += "01";
                    break;

                case EncryptionKeySource.BY_DEVICE_8_BYTES_RANDOM_NUMBER:
                    hex += "02";
                    break;

                case EncryptionKeySource.BY_SERVER_16_BYTES_WORKING_KEY:
                    hex += "04";
                    break;

                case EncryptionKeySource.BY_SERVER_8_BYTES_WORKING_KEY:
                    hex += "05";
                    break;

                case EncryptionKeySource.STORED_IN_DEVICE_16_BYTES_KEY:
                    hex += "06";
                    break;
                }
            }
            else {
                return null;
            }
        }
        else {
            hex += "00";
        }

        if (padding != null) {
            if (padding.GetType () == typeof (EncryptionPaddingMethod)) {
                EncryptionPaddingMethod paddingMethod = (EncryptionPaddingMethod)padding;

                // Only ZERO_PADDING (01) and PKCS7 (02) append a byte; other values add none.
                switch (paddingMethod) {
                case EncryptionPaddingMethod.ZERO_PADDING:
                    hex += "01";
                    break;

                case EncryptionPaddingMethod.PKCS7:
                    hex += "02";
                    break;
                }
            }
            else {
                return null;
            }
        }
        else {
            hex += "00";
        }

        // A key index of any type other than Int32 or String adds no byte, so the value is 3 bytes
        // long.
        if (keyIndex != null) {
            if (keyIndex.GetType () == typeof (Int32)) {
                Int32 index = (Int32)keyIndex;
                // The key index is cast to a byte, so only the low 8 bits are sent: 300 becomes
                // 0x2C.
                hex += ByteToHexString ((Byte)index);
            }
            else if (keyIndex.GetType () == typeof (String)) {
                try {
                    // Text is converted with Convert.ToInt32 and then wrapped by the same byte
                    // cast, so "256" gives "00"; non-numeric text returns null.
                    Int32 index = Convert.ToInt32 ((String)keyIndex);
                    hex += ByteToHexString ((Byte)index);
                }
                catch (Exception) {
                    return null;
                }
            }
        }
        else {
            hex += "00";
        }

        // Example: AES_CBC, BOTH, PKCS7 and key index 1 give "04030201", sent under the tag with
        // length "04".
        return ResourceKeys.LookupText152 + EncodeLength (hex.Length / 2) + hex;
    }

    /// <summary>
    /// Sends data followed by the optional extra bytes as one value under a single tag; either part
    /// failing to encode returns null.
    /// </summary>
    internal static String EncodeDataTlv (Object data, Object extra) {
        // Empty text fails here because EncodeByType rejects empty hex, but an empty byte array
        // passes as "" and produces a shorter value.
        String hex = EncodeByType (data, typeof (Byte[]));
        if (hex == null) {
            return null;
        }

        if (extra != null) {
            String extraHex = EncodeByType (extra, typeof (Byte[]));
            if (extraHex == null) {
                return null;
            }

            // The extra part is appended directly after the data with no separator or inner
            // length, so the receiver sees one combined value.
            hex += extraHex;
        }

        return ResourceKeys.LookupText153 + EncodeLength (hex.Length / 2) + hex;
    }

    /// <summary>
    /// Two nulls count as equal; one null and one array do not.
    /// </summary>
    internal static Boolean BytesEqual (Byte[] first, Byte[] second) {
        // Lengths are compared first, then bytes in order; the first difference returns false, so
        // only equal arrays are scanned to the end.
        if (first != null && second != null) {
            if (first.Length != second.Length) {
                return false;
            }
            else {
                for (Int32 i = 0; i < first.Length; i++) {
                    if (first[i] != second[i]) {
                        return false;
                    }
                }
                return true;
            }
        }
        else if (first == null && second == null) {
            return true;
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Flattens nested TLV nodes into key entries. Container nodes of the outer tag are walked
    /// recursively, and each matching entry node yields one CapkEntry, even if some of its fields
    /// are missing.
    /// </summary>
    internal static List<CapkEntry> ParseEmvTags (List<TlvNode> nodes) {
        CapkEntry entry;
        TlvNode child;
        List<CapkEntry> entries;
        Int32 index;
        TlvNode node;
        Int32 childIndex;

        entries = new List<CapkEntry> ();
        for (index = 0; index < nodes.Count; index++) {
            node = nodes[index];
            // Tags are compared case-insensitively, so a lowercase hex tag from the parser still
            // matches. Nodes with other tags are skipped and contribute no entries.
            if (node.Tag.Equals (ResourceKeys.LookupText177, StringComparison.OrdinalIgnoreCase)) {
                List<TlvNode> children = node.Children;
                // A fresh entry is made for each container, so fields from one container never
                // carry into the next; a child tag that repeats inside one container overwrites
                // the earlier value.
                entry = new CapkEntry ();
                for (childIndex = 0; childIndex < children.Count; childIndex++) {
                    child = children[childIndex];
                    if (child.Tag.Equals (ResourceKeys.LookupText185, StringComparison.OrdinalIgnoreCase)) {
                        entry.EntryKeyType = child.ValueHex;
                    }
                    else if (child.Tag.Equals (ResourceKeys.LookupText186, StringComparison.OrdinalIgnoreCase)) {
                        entry.EntryRid = child.ValueHex;
                    }
                    else if (child.Tag.Equals (ResourceKeys.LookupText188, StringComparison.OrdinalIgnoreCase)) {
                        entry.EntryExponent = child.ValueHex;
                        // Only the first 3 bytes are kept, so longer values are cut on the right.
                        if (entry.EntryExponent.Length > 6) {
                            // Example: "01000100" is cut to "010001".
                            entry.EntryExponent = entry.EntryExponent.Substring (0, 6);
                        }
                    }
                    else if (child.Tag.Equals (ResourceKeys.LookupText189, StringComparison.OrdinalIgnoreCase)) {
                        entry.EntryModulus = child.ValueHex;
                    }
                    else if (child.Tag.Equals (ResourceKeys.LookupText190, StringComparison.OrdinalIgnoreCase)) {
                        entry.EntryChecksum = child.ValueHex;
                    }
                    else if (child.Tag.Equals (ResourceKeys.LookupText191, StringComparison.OrdinalIgnoreCase)) {
                        entry.EntryExpiryDate = child.ValueHex;
                    }
                    else if (child.Tag.Equals (ResourceKeys.LookupText25, StringComparison.OrdinalIgnoreCase)) {
                        entry.EntryIndex = child.ValueHex;
                        // Only the last byte is kept, so "0001" becomes "01".
                        if (entry.EntryIndex.Length > 2) {
                            entry.EntryIndex = entry.EntryIndex.Substring (entry.EntryIndex.Length - 2);
                        }
                    }
                }

                entries.Add (entry);
            }
            else if (node.Tag.Equals (ResourceKeys.LookupText176, StringComparison.OrdinalIgnoreCase)) {
                // Nested groups are parsed by the same method and their entries appended at this
                // point, so the list keeps the order in which the entries appear in the tree.
                entries.AddRange (ParseEmvTags (node.Children));
            }
        }

        return entries;
    }

    /// <summary>
    /// Each matching node gives one key/value pair from its two child tags. A missing child leaves
    /// an empty string, and a repeated key makes Add throw.
    /// </summary>
    internal static Dictionary<String, String> ParseDictionaryTlv (List<TlvNode> nodes) {
        Int32 index, childIndex;
        TlvNode child;
        Dictionary<String, String> result = new Dictionary<String, String> ();
        for (index = 0; index < nodes.Count; index++) {
            TlvNode node = nodes[index];
            if (node.Tag.Equals (ResourceKeys.LookupText175, StringComparison.OrdinalIgnoreCase)) {
                List<TlvNode> children = node.Children;
                String key = String.Empty;
                String value = String.Empty;
                for (childIndex = 0; childIndex < children.Count; childIndex++) {
                    child = children[childIndex];
                    if (child.Tag.Equals (ResourceKeys.LookupText109, StringComparison.OrdinalIgnoreCase)) {
                        key = child.ValueHex;
                    }
                    else if (child.Tag.Equals (ResourceKeys.LookupText23, StringComparison.OrdinalIgnoreCase)) {
                        value = child.ValueHex;
                    }
                }
                // Two matching nodes that both lack the key child collide on the empty-string key,
                // so Add throws for them too.
                result.Add (key, value);
            }
        }

        return result;
    }

    internal static String GetCodeDescription (String code) {
        String description = String.Empty;

        if (code != null) {
            // The code is read as hex; non-hex text throws FormatException to the caller. Null
            // gives an empty description.
            Int32 value = Convert.ToInt32 (code, 16);
            switch (value) {
            case 0x01:
                description = StringTable.fns (-1170934756);
                break;

            case 0x02:
                description = StringTable.fns (-1170934746);
                break;

            case 0x03:
                description = StringTable.fns (-1170934706);
                break;

            case 0x04:
                description = StringTable.fns (-1170934704);
                break;

            case 0x05:
                description = StringTable.fns (-1170934683);
                break;

            case 0x06:
                description = StringTable.fns (-1170934646);
                break;

            case 0x07:
                description = StringTable.fns (-1170934637);
                break;

            case 0x08:
                description = StringTable.fns (-1170934606);
                break;

            case 0x09:
                description = StringTable.fns (-1170934555);
                break;

            case 0x0A:
                description = StringTable.fns (-1170934525);
                break;

            case 0x0B:
                description = StringTable.fns (-1170934491);
                break;

            case 0x0C:
                description = StringTable.fns (-1170934462);
                break;

            case 0x0D:
                description = StringTable.fns (-1170934427);
                break;

            case 0x0E:
                description = StringTable.fns (-1170934409);
                break;

            case 0x0F:
                description = StringTable.fns (-1170934381);
                break;

            case 0x10:
                description = StringTable.fns (-1170934339);
                break;

            case 0x11:
                description = StringTable.fns (-1170934317);
                break;

            case 0x12:
                description = StringTable.fns (-1170934282);
                break;

            case 0x13:
                description = StringTable.fns (-1170937299);
                break;

            case 0x14:
                description = StringTable.fns (-1170937266);
                break;

            case 0x15:
                description = StringTable.fns (-1170937248);
                break;

            case 0x16:
                description = StringTable.fns (-1170937214);
                break;

            case 0x17:
                description = StringTable.fns (-1170937170);
                break;

            case 0x18:
                description = StringTable.fns (-1170937141);
                break;

            case 0x19:
                description = StringTable.fns (-1170937132);
                break;

            case 0x1A:
                description = StringTable.fns (-1170937089);
                break;

            case 0x1B:
                description = StringTable.fns (-1170937062);
                break;

            case 0x1C:
                description = StringTable.fns (-1170937053);
                break;

            case 0x1D:
                description = StringTable.fns (-1170936929);
                break;

            case 0x1E:
                description = StringTable.fns (-1170936854);
                break;

            case 0x1F:
                description = StringTable.fns (-1170936845);
                break;

            case 0x20:
                description = StringTable.fns (-1170937825);
                break;

            case 0x21:
                description = StringTable.fns (-1170937797);
                break;

            case 0x22:
                description = StringTable.fns (-1170937786);
                break;

            case 0x23:
                description = StringTable.fns (-1170937770);
                break;

            case 0x24:
                description = StringTable.fns (-1170937731);
                break;

            case 0x25:
                description = StringTable.fns (-1170937726);
                break;

            case 0x26:
                description = StringTable.fns (-1170937685);
                break;

            case 0x27:
                description = StringTable.fns (-1170937665);
                break;

            case 0x28:
                description = StringTable.fns (-1170937638);
                break;

            case 0x29:
                description = StringTable.fns (-1170937620);
                break;

            case 0x2A:
                description = StringTable.fns (-1170937616);
                break;

            case 0x2B:
                description = StringTable.fns (-1170937571);
                break;

            case 0x2C:
                description = StringTable.fns (-1170937537);
                break;

            case 0x2D:
                description = StringTable.fns (-1170937532);
                break;

            case 0x2E:
                description = StringTable.fns (-1170937490);
                break;

            case 0x2F:
                description = StringTable.fns (-1170937488);
                break;

            case 0x30:
                description = StringTable.fns (-1170937443);
                break;

            case 0x31:
                description = StringTable.fns (-1170937439);
                break;

            case 0x32:
                description = StringTable.fns (-1170937420);
                break;

            case 0x33:
                description = StringTable.fns (-1170937379);
                break;

            case 0x34:
                description = StringTable.fns (-1170937351);
                break;

            case 0x35:
                description = StringTable.fns (-1170936310);
                break;

            case 0x36:
                description = StringTable.fns (-1170936290);
                break;

            case 0x37:
                description = StringTable.fns (-1170936284);
                break;

            case 0x38:
                description = StringTable.fns (-1170936250);
                break;

            case 0x39:
                description = StringTable.fns (-1170936217);
                break;

            case 0x3A:
                description = StringTable.fns (-1170936180);
                break;

            case 0x3B:
                description = StringTable.fns (-1170936145);
                break;

            case 0x3C:
                description = StringTable.fns (-1170936115);
                break;

            case 0x3D:
                description = StringTable.fns (-1170936098);
                break;

            case 0x3E:
                description = StringTable.fns (-1170936090);
                break;

            case 0x3F:
                description = StringTable.fns (-1170936056);
                break;

            case 0x40:
                description = StringTable.fns (-1170936047);
                break;

            case 0x41:
                description = StringTable.fns (-1170936001);
                break;

            case 0x42:
                description = StringTable.fns (-1170935984);
                break;

            case 0x43:
                description = StringTable.fns (-1170935946);
                break;

            case 0x44:
                description = StringTable.fns (-1170935901);
                break;

            case 0x45:
                description = StringTable.fns (-1170935848);
                break;

            case 0x46:
                description = StringTable.fns (-1170935820);
                break;

            case 0x47:
                description = StringTable.fns (-1170936759);
                break;

            case 0x48:
                description = StringTable.fns (-1170936746);
                break;

            case 0x49:
                description = StringTable.fns (-1170936715);
                break;

            case 0x4A:
                description = StringTable.fns (-1170936665);
                break;

            case 0x4D:
                description = StringTable.fns (-1170936577);
                break;

            case 0x4E:
                description = StringTable.fns (-1170936572);
                break;

            case 0x4F:
                description = StringTable.fns (-1170936539);
                break;

            case 0x50:
                description = StringTable.fns (-1170936477);
                break;

            case 0x51:
                description = StringTable.fns (-1170936445);
                break;

            case 0x52:
                description = StringTable.fns (-1170949156);
                break;

            case 0x53:
                description = StringTable.fns (-1170936404);
                break;

            case 0x54:
                description = StringTable.fns (-1170971869);
                break;

            case 0x55:
                description = StringTable.fns (-1170936374);
                break;

            case 0x56:
                description = StringTable.fns (-1170936332);
                break;

            case 0x57:
                description = StringTable.fns (-1170939337);
                break;

            case 0x58:
                description = StringTable.fns (-1170939311);
                break;

            case 0x59:
                description = StringTable.fns (-1170939265);
                break;

            case 0x5A:
                description = StringTable.fns (-1170939183);
                break;

            case 0x5B:
                description = StringTable.fns (-1170939152);
                break;

            // 0x5B and 0x5C read the same table entry and so give the same text.
            case 0x5C:
                description = StringTable.fns (-1170939152);
                break;

            case 0x5D:
                description = StringTable.fns (-1170988856);
                break;

            case 0x5E:
                description = StringTable.fns (-1170988809);
                break;

            case 0x5F:
                description = StringTable.fns (-1170939120);
                break;

            case 0x60:
                description = StringTable.fns (-1170939083);
                break;

            case 0x61:
                description = StringTable.fns (-1170939055);
                break;

            case 0x62:
                description = StringTable.fns (-1170939023);
                break;

            case 0x63:
                description = StringTable.fns (-1170938981);
                break;

            case 0x64:
                description = StringTable.fns (-1170938959);
                break;

            case 0x65:
                description = StringTable.fns (-1170938921);
                break;

            case 0x66:
                description = StringTable.fns (-1170939863);
                break;

            case 0x67:
                description = StringTable.fns (-1170939818);
                break;

            case 0x68:
                description = StringTable.fns (-1170939788);
                break;

            // 0x4B, 0x4C and every code not listed share the same text as 0x52.
            default:
                description = StringTable.fns (-1170949156);
                break;
            }

            // The prefix shows the code in decimal, so code "1A" appears as 26.
            description = StringTable.fns (-1170939732) + value + StringTable.fns (-1170939714) + description;
        }

        return description;
    }

    /// <summary>
    /// Groups a hex device error code into a log level. Null or unparsable codes stay at
    /// ERROR_LOGIN.
    /// </summary>
    internal static LogLevel MapErrorCode (String code) {
        LogLevel level;
        level = LogLevel.ERROR_LOGIN;
        try {
            if (code != null) {
                // Non-hex text throws inside the try, and the empty catch leaves the starting
                // ERROR_LOGIN in place.
                Int32 value = Convert.ToInt32 (code, 16);
                if (value == 0x49) {
                    level = LogLevel.AUTHENTICATION_ENCRYPTION_NEEDED;
                }
                else if (value == 0x4A) {
                    level = LogLevel.AUTHENTICATION_ENCRYPTION_NEEDED_UNDECRYPTABLE_BLOCK_RECEIVED;
                }
                else if (value == 0x52) {
                    level = LogLevel.SERVER_KEY_REQUIRED;
                }
                else if (value <= 0x52) {
                    level = LogLevel.ERROR_LOGIN;
                }
                else if (value == 0x53) {
                    level = LogLevel.APDU_NOT_READY;
                }
                else if (value == 0x54) {
                    level = LogLevel.TERMINAL_DATE_INVALID;
                }
                else if (value == 0x55) {
                    level = LogLevel.TERMINAL_TIME_INVALID;
                }
                else if (value == 0x57) {
                    level = LogLevel.HMAC_INCORRECT;
                }
                else if (value == 0x58) {
                    level = LogLevel.HMAC_INCORRECT;
                }
                else if (value == 0x5B) {
                    level = LogLevel.SERVER_KEY_REQUIRED;
                }
                else if (value == 0x5C) {
                    level = LogLevel.SERVER_KEY_REQUIRED;
                }
                else if (value == 0x5D) {
                    level = LogLevel.ERROR_LOGIN;
                }
                else if (value == 0x5E) {
                    level = LogLevel.ERROR_LOGIN;
                }
                else if (value == 0x5F) {
                    level = LogLevel.ERROR_LOGIN;
                }
                else if (value == 0x60) {
                    level = LogLevel.ERROR_LOGIN;
                }
                else if (value == 0x61) {
                    level = LogLevel.ERROR_LOGIN;
                }
                else if (value == 0x62) {
                    level = LogLevel.ERROR_LOGIN;
                }
                else if (value == 0x63) {
                    level = LogLevel.ERROR_LOGIN;
                }
                else if (value == 0x64) {
                    level = LogLevel.ERROR_LOGIN;
                }
                else if (value == 0x65) {
                    level = LogLevel.ERROR_MESSAGE_CREATION;
                }
                else if (value == 0x66) {
                    level = LogLevel.ERROR_MESSAGE_CREATION;
                }
                else if (value == 0x67) {
                    level = LogLevel.ERROR_LOGIN;
                }
                else if (value == 0x68) {
                    level = LogLevel.ERROR_LOGIN;
                }
                else {
                    // Codes above 0x52 with no case of their own, such as 0x56, 0x59, 0x5A and
                    // anything above 0x68, reach this point and are mapped to SERVER_KEY_REQUIRED.
                    if (value < 0x52) {
                        level = LogLevel.ERROR_LOGIN;
                    }
                    else {
                        level = LogLevel.SERVER_KEY_REQUIRED;
                    }
                }
            }
        }
        catch (Exception) {
        }
        return level;
    }

    /// <summary>
    /// 16 random bytes, returned as 32 hex characters.
    /// </summary>
    internal static String GenerateRandomHex () {
        // The bytes come from the platform's cryptographic random number generator rather than
        // from System.Random, so they are not derived from a seed the caller controls.
        RNGCryptoServiceProvider generator = new RNGCryptoServiceProvider ();
        Byte[] data = new Byte[16];
        generator.GetBytes (data);
        return BytesToHex (data);
    }

    /// <summary>
    /// Any value other than 0 or 1 maps to the third text.
    /// </summary>
    internal static String IntToFlag (Int32 value) {
        // Negative values and anything above 1 also take the third text.
        if (value == 0x00) {
            return StringTable.fns (-1170939704);
        }
        else if (value == 0x01) {
            return StringTable.fns (-1170939679);
        }
        else {
            return StringTable.fns (-1170939642);
        }
    }

    /// <summary>
    /// Appends a 3-byte check value: the first 6 hex digits of an all-zero block processed with the
    /// key.
    /// </summary>
    internal static String DeriveKeyCheck (String data, String key) {
        String result = CryptoUtil.AesEncryptEcbHex (key, data);
        String check = CryptoUtil.AesEncryptEcbHex ("0000000000000000", key);
        // The 3-byte check is appended after the processed data with no separator, so a receiver
        // separates them by taking the last 6 characters.
        result = result + check.Substring (0, 6);
        return result;
    }

    /// <summary>
    /// Builds a 64-byte block and returns it processed with blockKey, followed by 4 bytes of its
    /// CMAC under macKey.
    /// </summary>
    internal static String BuildSignedBlock (String data, String extra, String blockKey, String dataKey, String macKey) {
        // The lengths and the check are taken before padding, so they describe the real data, not
        // the zero fill.
        Int32 dataLength = data.Length;
        Int32 extraLength = extra.Length;

        String check = CryptoUtil.AesEncryptCbcHex ("0000000000000000", data);

        // extra is filled to 16 bytes and data to 32 bytes. Input that is already longer is not
        // cut.
        while (extra.Length < 32) {
            // Example: extra "AABB", 2 bytes, gets 28 zero digits added to reach 32 digits, 16
            // bytes.
            extra += "00";
        }
        // The length byte uses the unpadded size: data of 20 bytes (40 digits) sends the length
        // byte "14" and is filled here to 64 digits.
        while (data.Length < 64) {
            data += "00";
        }

        String encrypted = CryptoUtil.AesEncryptCbcHex (data, dataKey);
        // Layout: "00", data length byte, processed data, extra length byte, extra, 3-byte check.
        // Each length is in bytes and cast to one byte, so more than 255 bytes wraps.
        String block = "00" + ByteToHexString ((Byte)(dataLength / 2)) + encrypted + ByteToHexString ((Byte)(extraLength / 2)) + extra + check.Substring (0, 6);
        // Zero-filled to 64 bytes so the CMAC below sees whole 16-byte blocks.
        while (block.Length < 128) {
            block += "00";
        }
        // The MAC is computed over the plain block before it is processed with blockKey, and only
        // its first 4 bytes (8 digits) are appended.
        String mac = ComputeCmac (block, macKey);

        return CryptoUtil.AesEncryptCbcHex (block, blockKey) + mac.Substring (0, 8);
    }

    /// <summary>
    /// CMAC over 16-byte blocks, using only the first subkey and no final-block padding. The
    /// message must therefore be a non-empty multiple of 16 bytes; an empty message makes the final
    /// Array.Copy throw.
    /// </summary>
    internal static String ComputeCmac (String message, String key) {
        // Both strings go through HexStringToBytes, so invalid or odd-length hex throws from there
        // before any block work.
        Byte[] data = HexStringToBytes (message);
        Byte[] keyBytes = HexStringToBytes (key);

        // The subkey starts from an all-zero block processed with the key.
        Byte[] subkey = CryptoUtil.AesEncryptEcb (new Byte[16], keyBytes);

        Byte carry = 0;
        // The top bit is checked before shifting. If it was set, 0x87 is XORed into the last byte
        // after the one-bit left shift.
        if ((subkey[0] & 0x80) != 0) {
            // 0x87 is the reduction constant used in the standard CMAC subkey step for 128-bit
            // blocks; it is applied only when the bit shifted out of the top was 1.
            carry = 0x87;
        }

        // Shifts the 16 bytes left by one bit as a single 128-bit number, carrying each next
        // byte's top bit into the byte before it.
        for (Int32 i = 0; i < 15; i++) {
            // Example: a first byte 0x81 followed by 0xC0 becomes 0x02 after the shift, then 0x03
            // because the next byte's top bit is set.
            subkey[i] <<= 1;
            if ((subkey[i + 1] & 0x80) != 0) {
                subkey[i] |= 1;
            }
        }

        subkey[15] <<= 1;
        subkey[15] ^= carry;

        Byte[] chain = new Byte[16];
        Byte[] block = new Byte[16];

        Int32 blockIndex;
        // Chains all blocks except the last. The last block is mixed with the subkey below.
        for (blockIndex = 0; blockIndex < (data.Length / 16) - 1; blockIndex++) {
            Array.Copy (data, blockIndex * 16, block, 0, 16);

            for (Int32 j = 0; j < 16; j++) {
                block[j] ^= chain[j];
            }

            chain = CryptoUtil.AesEncryptEcb (block, keyBytes);
        }

        // blockIndex now points at the last whole block; any bytes past the last multiple of 16
        // are never read.
        Array.Copy (data, blockIndex * 16, block, 0, 16);

        for (Int32 j = 0; j < 16; j++) {
            block[j] ^= (Byte)(chain[j] ^ subkey[j]);
        }

        chain = CryptoUtil.AesEncryptEcb (block, keyBytes);

        // The full 16-byte result is returned as 32 hex digits; BuildSignedBlock keeps only the
        // first 8.
        return BytesToHex (chain);
    }

    internal static String Utf8StringToHex (String text) {
        // Null gives "" rather than null, so callers that test this result for null do not receive
        // null from here. Example: "Hé" gives "48C3A9" because é takes two UTF-8 bytes.
        if (text == null) {
            return String.Empty;
        }

        Byte[] data;

        data = Encoding.UTF8.GetBytes (text);

        if (data == null) {
            return String.Empty;
        }

        return BytesToHex (data);
    }

    /// <summary>
    /// Each byte becomes one char with the same code, so multi-byte UTF-8 sequences are not
    /// combined and "C3A9" gives two chars. An odd length after removing separators gives an empty
    /// string.
    /// </summary>
    internal static String HexToUtf8String (String hex) {
        if (hex == null) {
            return String.Empty;
        }

        // Every occurrence of the separator string is removed before the length test, so pairs
        // split by it are still read in order.
        if (hex.Contains (StringTable.fns (-1170988880))) {
            hex = hex.Replace (StringTable.fns (-1170988880), String.Empty);
        }
        if (hex.Length % 2 != 0) {
            return String.Empty;
        }

        StringBuilder builder = new StringBuilder ();

        // Example: "4142" gives "AB", one char per pair.
        for (Int32 i = 0; i < hex.Length; i += 2) {
            String pair = hex.Substring (i, 2);
            // Convert.ToUInt32 throws on a non-hex pair.
            builder.Append ((Char)Convert.ToUInt32 (pair, 16));
        }

        return builder.ToString ();
    }

    /// <summary>
    /// Blocks the calling thread for the whole delay.
    /// </summary>
    internal static void Sleep (Int32 milliseconds) {
        // Task.WaitAll on a single Task.Delay holds the caller like Thread.Sleep. A negative value
        // other than -1 makes Task.Delay throw ArgumentOutOfRangeException, and -1 waits forever.
        var tasks = new List<Task> { Task.Delay (milliseconds) };
        Task.WaitAll (tasks.ToArray ());
    }

    /// <summary>
    /// XORs byte by byte up to the shorter input, so "FFFF" with "0F" gives "F0". Empty input gives
    /// an empty string; invalid hex throws.
    /// </summary>
    internal static String XorHex (String first, String second) {
        Int32 index;
        Byte[] secondBytes, firstBytes;
        Int32 length;
        byte[] merge = null;

        // An odd-length input throws from HexStringToBytes before the empty check below is
        // reached.
        firstBytes = HexStringToBytes (first);
        secondBytes = HexStringToBytes (second);

        if (firstBytes == null || secondBytes == null || firstBytes.Length == 0 || secondBytes.Length == 0) {
            return String.Empty;
        }

        length = firstBytes.Length;
        if (secondBytes.Length < length) {
            length = secondBytes.Length;
        }

        merge = new Byte[length];
        for (index = 0; index < length; index++) {
            merge[index] = (Byte)(firstBytes[index] ^ secondBytes[index]);
        }

        return BytesToHex (merge);
    }

    /// <summary>
    /// Splits a run of tag bytes with no lengths or values into separate tags. "9F025A" gives
    /// "9F02" and "5A". A tag left unfinished at the end is dropped.
    /// </summary>
    internal static List<String> SplitTlvList (String hex) {
        Int32 state, index;
        Byte[] data;
        List<String> tags = new List<String> ();

        data = HexStringToBytes (hex);

        index = 0;
        state = 0;
        String tag = String.Empty;
        // Example "9F025A": 0x9F has its low five bits all set, so state becomes 1; 0x02 has its
        // top bit clear and closes "9F02"; 0x5A has low bits 11010, so it is a one-byte tag on its
        // own.
        for (; index < data.Length; index++) {
            tag += ByteToHexString (data[index]);
            if (state == 0) {
                //0, is 5 bits set?
                if ((data[index] & 0x1F) == 0x1F) {
                    state++;
                }
                else {
                    tags.Add (tag);
                    tag = String.Empty;
                    state = 0;
                }
                continue;
            }
            //1, is bit 7 set?
            if ((data[index] & 0x80) == 0x80) {
                state++;
            }
            else {
                tags.Add (tag);
                tag = String.Empty;
                state = 0;
            }
        }

        return tags;
    }

    /// <summary>
    /// Lengths are in hex digits: 1, 5, 1 or 3, 20, 2 and 1 bytes. EntryModulus is only checked for hex, so
    /// it may be any even length but not empty. A null field throws NullReferenceException.
    /// </summary>
    internal static Boolean IsValidKeySet (CapkEntry entry) {
        if (entry.EntryKeyType.Length != 2) {
            return false;
        }
        if (entry.EntryRid.Length != 10) {
            return false;
        }
        // One or three bytes: "03" and "010001" both pass, while "0003" is rejected.
        if (entry.EntryExponent.Length != 2 && entry.EntryExponent.Length != 6) {
            return false;
        }
        if (entry.EntryChecksum.Length != 40) {
            return false;
        }
        if (entry.EntryExpiryDate.Length != 4) {
            return false;
        }
        if (entry.EntryIndex.Length != 2) {
            return false;
        }
        // All lengths are checked before any hex content, so a field of the wrong length is
        // rejected without being parsed.
        if (!IsValidHex (entry.EntryKeyType)) {
            return false;
        }
        if (!IsValidHex (entry.EntryRid)) {
            return false;
        }
        if (!IsValidHex (entry.EntryExponent)) {
            return false;
        }
        if (!IsValidHex (entry.EntryChecksum)) {
            return false;
        }
        if (!IsValidHex (entry.EntryExpiryDate)) {
            return false;
        }
        if (!IsValidHex (entry.EntryIndex)) {
            return false;
        }
        if (!IsValidHex (entry.EntryModulus)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the listed keys are length-checked (lengths in bytes); other keys pass unchecked. An
    /// empty map is valid.
    /// </summary>
    internal static Boolean ValidateDeviceConfig (Dictionary<String, String> config) {
        Boolean check;

        Int32 length = 1;
        String value = String.Empty;
        // The keys are copied and sorted, so checks run in sorted key order; sorting changes which
        // failing key stops the loop, not the result.
        List<String> keys = new List<String> (config.Keys);
        keys.Sort ();

        check = false;
        foreach (String key in keys) {
            value = config[key];

            check = false;
            // Keys are matched case-insensitively, so "9f33" is checked like "9F33".
            if (key.Equals ("9F06", StringComparison.OrdinalIgnoreCase)) {
                length = 1;
                check = true;
            }
            else if (key.Equals ("9F33", StringComparison.OrdinalIgnoreCase)) {
                length = 5;
                check = true;
            }
            else if (key.Equals ("9F09", StringComparison.OrdinalIgnoreCase)) {
                length = 1;
                check = true;
            }
            else if (key.Equals ("9F35", StringComparison.OrdinalIgnoreCase)) {
                length = 20;
                check = true;
            }
            else if (key.Equals ("9F1E", StringComparison.OrdinalIgnoreCase)) {
                length = 2;
                check = true;
            }
            else if (key.Equals ("9F3C", StringComparison.OrdinalIgnoreCase)) {
                length = 1;
                check = true;
            }
            else if (key.Equals ("9F34", StringComparison.OrdinalIgnoreCase)) {
                // This key has no fixed length: any non-empty, even-length hex passes, while an
                // empty value fails because IsValidHex returns false for it.
                if (!IsValidHex (value)) {
                    return false;
                }
            }

            if (check) {
                // Example: key 9F33 needs 10 hex digits, so "E0F0C8" (6 digits) returns false. A
                // null value for a checked key throws NullReferenceException at value.Length.
                if (value.Length != length * 2 || !IsValidHex (value)) {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Hashes EntryRid, EntryIndex, EntryModulus and EntryExponent in that order with SHA-1 and returns 40 hex digits. If the hex
    /// is bad, the plain concatenation is returned instead of a hash.
    /// </summary>
    internal static String ComputeKeyDigest (CapkEntry entry) {
        // The parts are joined as hex text before conversion, so their order and exact digits
        // decide the hash; a null part counts as empty in the concatenation.
        String hash = entry.EntryRid + entry.EntryIndex + entry.EntryModulus + entry.EntryExponent;

        try {
            SHA1 md = new SHA1CryptoServiceProvider ();
            // SHA-1 gives 20 bytes, which BytesToHex turns into 40 digits, the same length
            // IsValidKeySet requires of EntryChecksum.
            hash = BytesToHex (md.ComputeHash (HexStringToBytes (hash)));
        }
        catch (Exception) {
        }
        return hash;
    }

    /// <summary>
    /// Local time, 17 digits down to milliseconds, with a fixed culture so the digits and calendar
    /// do not depend on machine settings.
    /// </summary>
    internal static String CurrentTimestamp () {
        // The layout is a 4-digit year, then month, day, 24-hour hour, minute and second, each 2
        // digits, then 3 millisecond digits, all zero-padded. A new CultureInfo object is created
        // on each call.
        return DateTime.Now.ToString ("yyyyMMddHHmmssfff", new CultureInfo ("en-US"));
    }

    /// <summary>
    /// Names without a mapping are returned unchanged.
    /// </summary>
    internal static String MapSettingName (String name) {
        String text = name;

        // Matching is ordinal and case-sensitive, and the first equal key wins; a null name throws
        // on the first Equals.
        if (name.Equals (ResourceKeys.LookupText275)) {
            text = ReaderMessages.MessageText30;
        }
        else if (name.Equals (ResourceKeys.LookupText23)) {
            text = ReaderMessages.MessageText31;
        }
        else if (name.Equals (ResourceKeys.LookupText276)) {
            text = ReaderMessages.MessageText32;
        }
        else if (name.Equals (ResourceKeys.LookupText278)) {
            text = ReaderMessages.MessageText34;
        }
        else if (name.Equals (ResourceKeys.LookupText279)) {
            text = ReaderMessages.MessageText35;
        }
        else if (name.Equals (ResourceKeys.LookupText280)) {
            text = ReaderMessages.MessageText36;
        }
        else if (name.Equals (ResourceKeys.LookupText286)) {
            text = ReaderMessages.MessageText42;
        }
        else if (name.Equals (ResourceKeys.LookupText287)) {
            text = ReaderMessages.MessageText43;
        }
        else if (name.Equals (ResourceKeys.LookupText288)) {
            text = ReaderMessages.MessageText44;
        }
        else if (name.Equals (ResourceKeys.LookupText281)) {
            text = ReaderMessages.MessageText37;
        }
        else if (name.Equals (ResourceKeys.LookupText282)) {
            text = ReaderMessages.MessageText38;
        }
        else if (name.Equals (ResourceKeys.LookupText283)) {
            text = ReaderMessages.MessageText39;
        }
        else if (name.Equals (ResourceKeys.LookupText289)) {
            text = ReaderMessages.MessageText45;
        }
        else if (name.Equals (ResourceKeys.LookupText284)) {
            text = ReaderMessages.MessageText40;
        }
        else if (name.Equals (ResourceKeys.LookupText285)) {
            text = ReaderMessages.MessageText41;
        }
        else if (name.Equals (ResourceKeys.LookupText277)) {
            text = ReaderMessages.MessageText33;
        }
        else if (name.Equals (ResourceKeys.LookupText445)) {
            text = ReaderMessages.MessageText46;
        }
        else if (name.Equals (ResourceKeys.LookupText446)) {
            text = ReaderMessages.MessageText47;
        }

        return text;
    }

    internal static Boolean HasValue (String text) {
        // Only null and "" count as empty; a string of spaces has a value.
        if (text != null && !text.Equals (String.Empty)) {
            return true;
        }
        return false;
    }

    internal static String IntToDecimalString (Int32 value) {
        // The custom format "00" pads to at least two digits: 5 gives "05", 123 gives "123" and -5
        // gives "-05".
        return value.ToString ("00");
    }

    /// <summary>
    /// The format is decimal, zero-padded to 3 digits: 7 gives "007" and 255 gives "255".
    /// </summary>
    internal static String IntToHexUpper (Int32 value) {
        // Wider values are not cut: 1234 gives "1234", and -7 gives "-007".
        return value.ToString ("000");
    }

    /// <summary>
    /// Same BER length form as EncodeLength, but as bytes: 0x1234 gives 82 12 34. A negative length
    /// is below 0x80 and is cast to a single byte.
    /// </summary>
    internal static Byte[] IntToBerLength (Int32 length) {
        if (length < 0x80) {
            return new Byte[] { (Byte)length };
        }

        //default: 2 bytes
        Int32 count = 1;
        //range: 2^8, 2 bytes
        if (length < 0x100) {
            // Lengths 0x80 to 0xFF need one length byte: 200 gives 81 C8, the same bytes
            // EncodeLength writes as "81C8".
            count = 1;
        }
        //range: 2^16, 3 bytes
        else if (length < 0x10000) {
            count = 2;
        }
        //range: 2^24, 4 bytes
        else if (length < 0x1000000) {
            count = 3;
        }
        else {
            count = 4;
        }
        //range: 2^32, 5 byte as limit
        Byte[] result = new Byte[count + 1];
        //first byte = 128 + number of subsequent length bytes
        Int32 first = count | 0x80;
        result[0] = (Byte)first;

        for (Int32 index = 0; index < count;) {
            // Writes the length bytes most significant first.
            result[index + 1] = (Byte)((length >> (((count - 1) - index) * 8)) & 0xff);
            ++index;
        }

        return result;
    }

    /// <summary>
    /// Compares against the character codes '0' to '5' (0x30 to 0x35), not the numbers 0 to 5.
    /// Passing 0 gives NONE.
    /// </summary>
    internal static PadKind ToPadKind (Int32 code) {
        if (code == '0') {
            return PadKind.TEK;
        }
        else if (code == '1') {
            return PadKind.TAK;
        }
        else if (code == '2') {
            return PadKind.TPK;
        }
        else if (code == '3') {
            return PadKind.TAK_TEK;
        }
        else if (code == '4') {
            return PadKind.TAK_TPK;
        }
        else if (code == '5') {
            return PadKind.TEK_TPK;
        }
        else {
            return PadKind.NONE;
        }
    }

    internal static String NullToEmpty (String text) {
        if (text == null) {
            return String.Empty;
        }
        return text;
    }

    internal static Int64 UnixTimeMilliseconds () {
        // Milliseconds since the Unix epoch in UTC, cut to a whole number.
        return (Int64)(DateTime.UtcNow - UnixEpoch).TotalMilliseconds;
    }

    internal static Boolean IsNotNull (Object value) {
        if (value == null) {
            return false;
        }
        return true;
    }

    internal static Boolean ListContains (List<String> list, String value) {
        // A null list counts as not containing the value, and a null value never equals a non-null
        // entry.
        if (list == null) {
            return false;
        }

        for (Int32 i = 0; i < list.Count; i++) {
            // A null entry in the list throws NullReferenceException here.
            if (list[i].Equals (value)) {
                return true;
            }
        }

        return false;
    }

    internal static Boolean IsKnownField (String name) {
        // A null name throws NullReferenceException on the first Equals; each match is ordinal and
        // case-sensitive.
        if (name.Equals (FieldKeys.bow)
            || name.Equals (FieldKeys.box)
            || name.Equals (FieldKeys.boy)
            || name.Equals (FieldKeys.boz)
            || name.Equals (FieldKeys.bpa)
            || name.Equals (FieldKeys.bpb)
            || name.Equals (FieldKeys.bpc)
            || name.Equals (FieldKeys.bpd)
            || name.Equals (FieldKeys.bpe)
            || name.Equals (FieldKeys.bpf)
            || name.Equals (FieldKeys.bpg)
            || name.Equals (FieldKeys.bph)
            || name.Equals (FieldKeys.bpi)
            || name.Equals (FieldKeys.bpj)
            || name.Equals (FieldKeys.bpk)
            || name.Equals (FieldKeys.bpl)
            || name.Equals (FieldKeys.bpm)
            || name.Equals (FieldKeys.bpn)
            || name.Equals (FieldKeys.bpo)
            || name.Equals (FieldKeys.bpp)
            || name.Equals (FieldKeys.bpq)
            || name.Equals (FieldKeys.bpr)
            || name.Equals (FieldKeys.bps)
            || name.Equals (FieldKeys.bpt)
            || name.Equals (FieldKeys.bpu)
            || name.Equals (FieldKeys.bpv)
            || name.Equals (FieldKeys.bpw)
            || name.Equals (FieldKeys.bpx)
            || name.Equals (FieldKeys.bpy)
            || name.Equals (FieldKeys.bpz)
            || name.Equals (FieldKeys.bqa)
            || name.Equals (FieldKeys.bqb)
            || name.Equals (FieldKeys.bqc)
            || name.Equals (FieldKeys.bqd)
            || name.Equals (FieldKeys.bqe)
            || name.Equals (FieldKeys.bqf)
            || name.Equals (FieldKeys.bqg)
            || name.Equals (FieldKeys.bqh)
            || name.Equals (FieldKeys.bqi)
            || name.Equals (FieldKeys.bqj)
            || name.Equals (FieldKeys.bqk)
            || name.Equals (FieldKeys.bql)
            || name.Equals (FieldKeys.bqm)
            || name.Equals (FieldKeys.bqn)
            || name.Equals (FieldKeys.bqo)
            || name.Equals (FieldKeys.bqp)
            || name.Equals (FieldKeys.bqq)
            || name.Equals (FieldKeys.bqr)
            || name.Equals (FieldKeys.bqs)
            || name.Equals (FieldKeys.bqt)
            || name.Equals (FieldKeys.bqu)
            || name.Equals (FieldKeys.bqv)
            || name.Equals (FieldKeys.bqw)
            || name.Equals (FieldKeys.bqx)
            || name.Equals (FieldKeys.bqy)
            || name.Equals (FieldKeys.bqz)
            || name.Equals (FieldKeys.bra)
            || name.Equals (FieldKeys.brb)
            || name.Equals (FieldKeys.brc)
            || name.Equals (FieldKeys.brd)
            || name.Equals (FieldKeys.bre)
        ) {
            return true;
        }

        return false;
    }
}
