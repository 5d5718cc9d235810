/*
 * Converts between hex strings, bytes and text, and builds tag-length-value hex fields and
 * transaction records. FormatField picks a formatting rule from the tag, calls FormatValue to turn
 * the value into a hex or digit string, and prefixes the tag and a LengthToHex length.
 * BuildTransactionRecord emits amount, cashback, currency, decimal count and transaction type in
 * that fixed order, using TagFormats to learn how many fraction digits a currency code has.
 * Key-record helpers check field lengths and hex content and compute a SHA-1 digest over the
 * concatenated hex fields. All members are static, and TagFormats is the only shared state: the
 * static constructor fills it and the code here only reads it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using wisepad_pcwd_ver1;
using TransactionType3 = Lorbetix.ValsaVel.ClassicDesktop.TransactionType;


/// <summary>
/// The class holds no instance data. Failures show up either as a null or empty return or as an
/// exception thrown by parsing or hex decoding, depending on the method, so callers must handle
/// both.
/// </summary>
internal sealed class MessageCodec {
    
    /// <summary>
    /// Maps a code string to the number of digits after the decimal point. BuildTransactionRecord
    /// looks the padded currency code up here and rejects any code that is not a key. The value
    /// sets both the validation pattern and how many characters the integer and fraction parts get.
    /// The table holds 20 entries with 0, 144 with 2 and 7 with 3.
    /// </summary>
    internal static readonly System.Collections.Generic.Dictionary<string, int> TagFormats;
    
    /// <summary>
    /// Runs once, before the first use of the class. Dictionary.Add throws on a repeated key, so
    /// two equal decoded keys would make the type initializer fail and every later use of
    /// MessageCodec throw TypeInitializationException. Keys use the default ordinal comparer, so
    /// lookups are case-sensitive.
    /// </summary>
    static MessageCodec() {
        TagFormats = new System.Collections.Generic.Dictionary<string, int>();
        // Codes with value 0 have amounts with no fractional digits. BuildTransactionRecord then
        // uses a separate fixed pattern and pads the integer part to all twelve characters.
        TagFormats.Add(StringTable.Decode(-1170932602), 0);
        TagFormats.Add(StringTable.Decode(-1170932589), 0);
        TagFormats.Add(StringTable.Decode(-1170932564), 0);
        TagFormats.Add(StringTable.Decode(-1170932551), 0);
        TagFormats.Add(StringTable.Decode(-1170932558), 0);
        TagFormats.Add(StringTable.Decode(-1170932529), 0);
        TagFormats.Add(StringTable.Decode(-1170932520), 0);
        TagFormats.Add(StringTable.Decode(-1170932523), 0);
        TagFormats.Add(StringTable.Decode(-1170932498), 0);
        TagFormats.Add(StringTable.Decode(-1170932485), 0);
        TagFormats.Add(StringTable.Decode(-1170932492), 0);
        TagFormats.Add(StringTable.Decode(-1170932479), 0);
        TagFormats.Add(StringTable.Decode(-1170932454), 0);
        TagFormats.Add(StringTable.Decode(-1170932457), 0);
        TagFormats.Add(StringTable.Decode(-1170932448), 0);
        TagFormats.Add(StringTable.Decode(-1170932419), 0);
        TagFormats.Add(StringTable.Decode(-1170932426), 0);
        TagFormats.Add(StringTable.Decode(-1170932413), 0);
        TagFormats.Add(StringTable.Decode(-1170932388), 0);
        TagFormats.Add(StringTable.Decode(-1170932375), 0);
        // Codes with value 2 get a pattern built with the numbers 10 and 2, a ten-character
        // integer part and a two-character fraction.
        TagFormats.Add(StringTable.Decode(-1170991839), 2);
        TagFormats.Add(StringTable.Decode(-1170932382), 2);
        TagFormats.Add(StringTable.Decode(-1170932353), 2);
        TagFormats.Add(StringTable.Decode(-1170932344), 2);
        TagFormats.Add(StringTable.Decode(-1170932347), 2);
        TagFormats.Add(StringTable.Decode(-1170932322), 2);
        TagFormats.Add(StringTable.Decode(-1170959221), 2);
        TagFormats.Add(StringTable.Decode(-1170932309), 2);
        TagFormats.Add(StringTable.Decode(-1170932316), 2);
        TagFormats.Add(StringTable.Decode(-1170932303), 2);
        TagFormats.Add(StringTable.Decode(-1170932278), 2);
        TagFormats.Add(StringTable.Decode(-1170932281), 2);
        TagFormats.Add(StringTable.Decode(-1170932272), 2);
        TagFormats.Add(StringTable.Decode(-1170932243), 2);
        TagFormats.Add(StringTable.Decode(-1170932250), 2);
        TagFormats.Add(StringTable.Decode(-1170932237), 2);
        TagFormats.Add(StringTable.Decode(-1170935284), 2);
        TagFormats.Add(StringTable.Decode(-1170935271), 2);
        TagFormats.Add(StringTable.Decode(-1170959897), 2);
        TagFormats.Add(StringTable.Decode(-1170958688), 2);
        TagFormats.Add(StringTable.Decode(-1170935278), 2);
        TagFormats.Add(StringTable.Decode(-1170935249), 2);
        TagFormats.Add(StringTable.Decode(-1170935240), 2);
        TagFormats.Add(StringTable.Decode(-1170935243), 2);
        TagFormats.Add(StringTable.Decode(-1170935218), 2);
        TagFormats.Add(StringTable.Decode(-1170935205), 2);
        TagFormats.Add(StringTable.Decode(-1170957209), 2);
        TagFormats.Add(StringTable.Decode(-1170957140), 2);
        TagFormats.Add(StringTable.Decode(-1170935212), 2);
        TagFormats.Add(StringTable.Decode(-1170935199), 2);
        TagFormats.Add(StringTable.Decode(-1170956892), 2);
        TagFormats.Add(StringTable.Decode(-1170956854), 2);
        TagFormats.Add(StringTable.Decode(-1170935174), 2);
        TagFormats.Add(StringTable.Decode(-1170935177), 2);
        TagFormats.Add(StringTable.Decode(-1170935168), 2);
        TagFormats.Add(StringTable.Decode(-1170935139), 2);
        TagFormats.Add(StringTable.Decode(-1170935146), 2);
        TagFormats.Add(StringTable.Decode(-1170935133), 2);
        TagFormats.Add(StringTable.Decode(-1170935108), 2);
        TagFormats.Add(StringTable.Decode(-1170935095), 2);
        TagFormats.Add(StringTable.Decode(-1170935102), 2);
        TagFormats.Add(StringTable.Decode(-1170935073), 2);
        TagFormats.Add(StringTable.Decode(-1170935064), 2);
        TagFormats.Add(StringTable.Decode(-1170935067), 2);
        TagFormats.Add(StringTable.Decode(-1170935042), 2);
        TagFormats.Add(StringTable.Decode(-1170935029), 2);
        TagFormats.Add(StringTable.Decode(-1170935036), 2);
        TagFormats.Add(StringTable.Decode(-1170935023), 2);
        TagFormats.Add(StringTable.Decode(-1170934998), 2);
        TagFormats.Add(StringTable.Decode(-1170935001), 2);
        TagFormats.Add(StringTable.Decode(-1170934992), 2);
        TagFormats.Add(StringTable.Decode(-1170934963), 2);
        TagFormats.Add(StringTable.Decode(-1170934970), 2);
        TagFormats.Add(StringTable.Decode(-1170934957), 2);
        TagFormats.Add(StringTable.Decode(-1170934932), 2);
        TagFormats.Add(StringTable.Decode(-1170934919), 2);
        TagFormats.Add(StringTable.Decode(-1170934926), 2);
        TagFormats.Add(StringTable.Decode(-1170934897), 2);
        TagFormats.Add(StringTable.Decode(-1170934888), 2);
        TagFormats.Add(StringTable.Decode(-1170934891), 2);
        TagFormats.Add(StringTable.Decode(-1170934866), 2);
        TagFormats.Add(StringTable.Decode(-1170934853), 2);
        TagFormats.Add(StringTable.Decode(-1170934860), 2);
        TagFormats.Add(StringTable.Decode(-1170934847), 2);
        TagFormats.Add(StringTable.Decode(-1170934822), 2);
        TagFormats.Add(StringTable.Decode(-1170934825), 2);
        TagFormats.Add(StringTable.Decode(-1170934816), 2);
        TagFormats.Add(StringTable.Decode(-1170934787), 2);
        TagFormats.Add(StringTable.Decode(-1170934794), 2);
        TagFormats.Add(StringTable.Decode(-1170935805), 2);
        TagFormats.Add(StringTable.Decode(-1170935780), 2);
        TagFormats.Add(StringTable.Decode(-1170935767), 2);
        TagFormats.Add(StringTable.Decode(-1170935774), 2);
        TagFormats.Add(StringTable.Decode(-1170935745), 2);
        TagFormats.Add(StringTable.Decode(-1170935736), 2);
        TagFormats.Add(StringTable.Decode(-1170935739), 2);
        TagFormats.Add(StringTable.Decode(-1170935714), 2);
        TagFormats.Add(StringTable.Decode(-1170935701), 2);
        TagFormats.Add(StringTable.Decode(-1170935708), 2);
        TagFormats.Add(StringTable.Decode(-1170935695), 2);
        TagFormats.Add(StringTable.Decode(-1170935670), 2);
        TagFormats.Add(StringTable.Decode(-1170935673), 2);
        TagFormats.Add(StringTable.Decode(-1170935664), 2);
        TagFormats.Add(StringTable.Decode(-1170935635), 2);
        TagFormats.Add(StringTable.Decode(-1170935642), 2);
        TagFormats.Add(StringTable.Decode(-1170935629), 2);
        TagFormats.Add(StringTable.Decode(-1170935604), 2);
        TagFormats.Add(StringTable.Decode(-1170935591), 2);
        TagFormats.Add(StringTable.Decode(-1170935598), 2);
        TagFormats.Add(StringTable.Decode(-1170935569), 2);
        TagFormats.Add(StringTable.Decode(-1170935560), 2);
        TagFormats.Add(StringTable.Decode(-1170935563), 2);
        TagFormats.Add(StringTable.Decode(-1170935538), 2);
        TagFormats.Add(StringTable.Decode(-1170935525), 2);
        TagFormats.Add(StringTable.Decode(-1170935532), 2);
        TagFormats.Add(StringTable.Decode(-1170935519), 2);
        TagFormats.Add(StringTable.Decode(-1170935494), 2);
        TagFormats.Add(StringTable.Decode(-1170935497), 2);
        TagFormats.Add(StringTable.Decode(-1170935488), 2);
        TagFormats.Add(StringTable.Decode(-1170935459), 2);
        TagFormats.Add(StringTable.Decode(-1170935466), 2);
        TagFormats.Add(StringTable.Decode(-1170935453), 2);
        TagFormats.Add(StringTable.Decode(-1170935428), 2);
        TagFormats.Add(StringTable.Decode(-1170935415), 2);
        TagFormats.Add(StringTable.Decode(-1170935422), 2);
        TagFormats.Add(StringTable.Decode(-1170935393), 2);
        TagFormats.Add(StringTable.Decode(-1170935384), 2);
        TagFormats.Add(StringTable.Decode(-1170935387), 2);
        TagFormats.Add(StringTable.Decode(-1170935362), 2);
        TagFormats.Add(StringTable.Decode(-1170935349), 2);
        TagFormats.Add(StringTable.Decode(-1170935356), 2);
        TagFormats.Add(StringTable.Decode(-1170935343), 2);
        TagFormats.Add(StringTable.Decode(-1170935318), 2);
        TagFormats.Add(StringTable.Decode(-1170935321), 2);
        TagFormats.Add(StringTable.Decode(-1170935312), 2);
        TagFormats.Add(StringTable.Decode(-1170934259), 2);
        TagFormats.Add(StringTable.Decode(-1170934266), 2);
        TagFormats.Add(StringTable.Decode(-1170934253), 2);
        TagFormats.Add(StringTable.Decode(-1170934228), 2);
        TagFormats.Add(StringTable.Decode(-1170934215), 2);
        TagFormats.Add(StringTable.Decode(-1170934222), 2);
        TagFormats.Add(StringTable.Decode(-1170934193), 2);
        TagFormats.Add(StringTable.Decode(-1170934184), 2);
        TagFormats.Add(StringTable.Decode(-1170934187), 2);
        TagFormats.Add(StringTable.Decode(-1170934162), 2);
        TagFormats.Add(StringTable.Decode(-1170934149), 2);
        TagFormats.Add(StringTable.Decode(-1170934156), 2);
        TagFormats.Add(StringTable.Decode(-1170934143), 2);
        TagFormats.Add(StringTable.Decode(-1170934118), 2);
        TagFormats.Add(StringTable.Decode(-1170934121), 2);
        TagFormats.Add(StringTable.Decode(-1170934112), 2);
        TagFormats.Add(StringTable.Decode(-1170934083), 2);
        TagFormats.Add(StringTable.Decode(-1170934090), 2);
        TagFormats.Add(StringTable.Decode(-1170934077), 2);
        TagFormats.Add(StringTable.Decode(-1170934052), 2);
        TagFormats.Add(StringTable.Decode(-1170934039), 2);
        TagFormats.Add(StringTable.Decode(-1170934046), 2);
        TagFormats.Add(StringTable.Decode(-1170934017), 2);
        TagFormats.Add(StringTable.Decode(-1170934008), 2);
        TagFormats.Add(StringTable.Decode(-1170934011), 2);
        TagFormats.Add(StringTable.Decode(-1170933986), 2);
        TagFormats.Add(StringTable.Decode(-1170933973), 2);
        TagFormats.Add(StringTable.Decode(-1170933980), 2);
        TagFormats.Add(StringTable.Decode(-1170933967), 2);
        // Codes with value 3 pad the integer part to nine characters and the fraction to three.
        TagFormats.Add(StringTable.Decode(-1170933942), 3);
        TagFormats.Add(StringTable.Decode(-1170933945), 3);
        TagFormats.Add(StringTable.Decode(-1170933936), 3);
        TagFormats.Add(StringTable.Decode(-1170933907), 3);
        TagFormats.Add(StringTable.Decode(-1170933914), 3);
        TagFormats.Add(StringTable.Decode(-1170933901), 3);
        TagFormats.Add(StringTable.Decode(-1170933876), 3);
    }
    
    /// <summary>
    /// BitConverter.ToString renders each byte as two uppercase hex digits, and every occurrence of
    /// a decoded string is then removed. Wrapping the byte in a one-element array lets the array
    /// routine serve a single byte.
    /// </summary>
    internal static string ByteToHex(byte value) {
        return System.BitConverter.ToString(new byte[] {
                    value}).Replace(StringTable.Decode(-1170978182), string.Empty);
    }
    /// <summary>
    /// Works like ByteToHex over a whole array. An empty array gives an empty string, and a null
    /// array makes BitConverter throw ArgumentNullException.
    /// </summary>
    internal static string BytesToHex(byte[] data) {
        return System.BitConverter.ToString(data).Replace(StringTable.Decode(-1170978182), string.Empty);
    }
    /// <summary>
    /// Decodes the whole array as UTF-8 and strips NUL characters from both ends, so a zero-filled
    /// fixed-size buffer comes back as just its text. NULs inside the text are kept.
    /// </summary>
    internal static string BytesToText(byte[] data) {
        return System.Text.Encoding.UTF8.GetString(data, 0, data.Length).Trim('\0');
    }
    /// <summary>
    /// Reads the string in pairs of characters, high nibble first. The output length is half the
    /// input length rounded down, so an odd-length string loses its last character: "1A2" gives the
    /// single byte 0x1A. Any character outside 0-9, A-F and a-f makes HexDigitValue throw.
    /// </summary>
    internal static byte[] HexToBytes(string hex) {
        byte[] result = new byte[hex.Length >> 1];
        for (int index = 0; (index < (hex.Length >> 1)); index++) {
            // Each byte is 16 times the first digit plus the second. For example, "7f" gives 7 ×
            // 16 + 15 = 127.
            result[index] = ((byte)(((HexDigitValue(hex[(index << 1)]) << 4) 
                        + HexDigitValue(hex[((index << 1) + 1)])) 
                        + 0));
        }
        return result;
    }
    /// <summary>
    /// Maps one ASCII hex digit to 0–15 and accepts both letter cases. Every other code point
    /// raises ArgumentOutOfRangeException, and IsValidHex relies on that exception to detect bad
    /// input.
    /// </summary>
    internal static int HexDigitValue(char digit) {
        int code = digit;
        // Rejects everything below '0' (48).
        if ((code < 48)) {
            throw new System.ArgumentOutOfRangeException();
        }
        // Rejects the gap between '9' (57) and 'A' (65), which holds ':' through '@'.
        if (((code > 57) 
                    && (code < 65))) {
            throw new System.ArgumentOutOfRangeException();
        }
        // Rejects everything between 'F' (70) and 'a' (97): the letters G–Z, '[' through '`', and
        // so on.
        if (((code > 70) 
                    && (code < 97))) {
            throw new System.ArgumentOutOfRangeException();
        }
        // Rejects everything past 'f' (102).
        if ((code > 102)) {
            throw new System.ArgumentOutOfRangeException();
        }
        // Subtracts 48 for digits, 55 for 'A'–'F' and 87 for 'a'–'f'. For example, 'B' (66) gives
        // 11 and 'c' (99) gives 12.
        return (code - ((code < 58) ? 48 : ((code < 97) ? 55 : 87)));
    }
    /// <summary>
    /// Returns true only for a non-null, non-empty, even-length string made entirely of hex digits.
    /// The length test must come first because HexToBytes ignores a trailing odd character instead
    /// of failing.
    /// </summary>
    internal static bool IsValidHex(string hex) {
        if (((hex == null) 
                    || ((hex.Length == 0) || ((hex.Length % 2) != 0)))) {
            return false;
        }
        // Validity is tested by running the full conversion and discarding the bytes, so each
        // check costs a complete decode.
        try {
            HexToBytes(hex);
            return true;
        }
        catch (Exception _) {
            return false;
        }
    }
    /// <summary>
    /// Turns a value into the string used inside a field, or returns null. Null comes back when the
    /// value's runtime type does not suit the requested type or when the value is out of range.
    /// Each branch tests the requested type first and the value's type second, so asking for int
    /// with a long value falls through to the final null.
    /// </summary>
    internal static string FormatValue(object value, System.Type type) {
        string hex;
        string mode;
        string number;
        string tags;
        int index;
        string flag;
        // Hex branch. A string is left-padded with a decoded prefix until its length is even, then
        // must pass IsValidHex, so an empty string fails and gives null. A byte array is converted
        // directly with no further check.
        if ((type == typeof(byte[]))) {
            if ((value is string)) {
                hex = ((string)(value));
                for (; ((hex.Length % 2) != 0); hex = (StringTable.Decode(-1170984096) + hex)) {
                }
                if (MessageCodec.IsValidHex(hex)) {
                    return hex;
                }
                return null;
            }
            if ((value is byte[])) {
                return MessageCodec.BytesToHex(((byte[])(value)));
            }
        }
        else {
            // Only the four listed modes have codes. Any other CheckCardMode value returns null,
            // and a value of another type ends in the final null.
            if ((type == typeof(CheckCardMode))) {
                if ((value is CheckCardMode)) {
                    switch (((CheckCardMode)(value))) {
                        case CheckCardMode.SWIPE:
                            mode = StringTable.Decode(-1170988750);
                            break;
                        case CheckCardMode.INSERT:
                            mode = StringTable.Decode(-1170977996);
                            break;
                        case CheckCardMode.TAP:
                            mode = StringTable.Decode(-1170977969);
                            break;
                        case CheckCardMode.SWIPE_OR_INSERT:
                            mode = StringTable.Decode(-1170991850);
                            break;
                        default:
                            return null;
                    }
                    return mode;
                }
            }
            else {
                // Integer branch. It accepts an int, or a string parsed with the invariant
                // culture; Int32.Parse throws on non-numeric or out-of-range text, and nothing
                // here catches that. A negative number gives null. Zero and positive numbers are
                // formatted with a decoded format string and then left-padded to an even length.
                if ((type == typeof(int))) {
                    int amount;
                    if ((value is string)) {
                        amount = System.Int32.Parse(((string)(value)), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else {
                        if ((value is int)) {
                            amount = ((int)(value));
                        }
                        else {
                            return null;
                        }
                    }
                    if ((amount < 0)) {
                        return null;
                    }
                    number = amount.ToString(StringTable.Decode(-1170970625));
                    for (; ((number.Length % 2) != 0); number = (StringTable.Decode(-1170984096) + number)) {
                    }
                    return number;
                }
                else {
                    // Concatenates the bytes that ElementCodes.Tags holds for each element, as
                    // hex, in array order with repeats kept. An empty array produces an empty
                    // string, which is turned into null.
                    if ((type == typeof(DataElement[]))) {
                        if ((value is DataElement[])) {
                            tags = string.Empty;
                            DataElement[] elements = ((DataElement[])(value));
                            for (index = 0; (index < elements.Length); index++) {
                                tags = (tags + MessageCodec.BytesToHex(ElementCodes.Tags[elements[index]]));
                            }
                            if (tags.Equals(string.Empty, StringComparison.OrdinalIgnoreCase)) {
                                return null;
                            }
                            return tags;
                        }
                    }
                    else {
                        // Boolean.Parse accepts only "true" or "false" in any letter case. Any
                        // other text throws, is caught, and becomes null. A real bool maps
                        // straight to the same two decoded codes; the code for true comes from the
                        // same table entry as SWIPE and VISA.
                        if ((type == typeof(bool))) {
                            if ((value is string)) {
                                try {
                                    if (System.Boolean.Parse(((string)(value)))) {
                                        flag = StringTable.Decode(-1170988750);
                                    }
                                    else {
                                        flag = StringTable.Decode(-1170983963);
                                    }
                                }
                                catch (Exception _) {
                                    flag = null;
                                }
                                return flag;
                            }
                            if ((value is bool)) {
                                if (((bool)(value))) {
                                    return StringTable.Decode(-1170988750);
                                }
                                return StringTable.Decode(-1170983963);
                            }
                        }
                        else {
                            // A string passes through unchanged with no hex check. FormatField
                            // then takes its length as half the character count.
                            if ((type == typeof(string))) {
                                if ((value is string)) {
                                    return ((string)(value));
                                }
                            }
                            else {
                                // The three schemes reuse the table entries of SWIPE, INSERT and
                                // SWIPE_OR_INSERT respectively. Any other scheme gives null.
                                if (((type == typeof(CardScheme)) 
                                            && (value is CardScheme))) {
                                    switch (((CardScheme)(value))) {
                                        case CardScheme.VISA:
                                            tags = StringTable.Decode(-1170988750);
                                            break;
                                        case CardScheme.MASTER:
                                            tags = StringTable.Decode(-1170977996);
                                            break;
                                        case CardScheme.UNIONPAY:
                                            tags = StringTable.Decode(-1170991850);
                                            break;
                                        default:
                                            return null;
                                    }
                                    return tags;
                                }
                            }
                        }
                    }
                }
            }
        }
        // Reached when the requested type is none of the handled ones, or when the value's runtime
        // type does not match the requested type.
        return null;
    }
    /// <summary>
    /// Builds a length prefix. The length is formatted with a decoded format string and left-padded
    /// to an even length. Values below 128 are returned as they are. Larger values get an extra
    /// leading number, 128 ORed with the count of character pairs, the same shape as BER-TLV
    /// long-form lengths. For example, if 200 formats to two characters, the leading number is 1 |
    /// 128 = 129, formatted the same way.
    /// </summary>
    internal static string LengthToHex(int length) {
        string hex = length.ToString(StringTable.Decode(-1170970625));
        for (; ((hex.Length % 2) != 0); hex = (StringTable.Decode(-1170984096) + hex)) {
        }
        if ((length < 128)) {
            return hex;
        }
        hex = ((hex.Length / 2) | 128).ToString(StringTable.Decode(-1170970625)) + hex;
        return hex;
    }
    /// <summary>
    /// Encodes one field as tag, length and value, choosing how to render the value from the group
    /// the tag belongs to. Unknown tags, unsuitable values and out-of-range numbers give null.
    /// Numeric strings that do not parse still throw from Convert.ToInt32 or Int32.Parse.
    /// </summary>
    internal static string FormatField(object value, string tag) {
        string encoded = null;
        // This tag's value must be a CheckCardMode; FormatValue rejects anything else.
        if (tag.Equals(EncodedStrings.EncodedText045, StringComparison.OrdinalIgnoreCase)) {
            encoded = FormatValue(value, typeof(CheckCardMode));
            if ((encoded == null)) {
                return null;
            }
        }
        else {
            // Eight tags take a decimal number of at most four digits.
            if ((((((((tag.Equals(EncodedStrings.EncodedText110, StringComparison.OrdinalIgnoreCase) 
                            || tag.Equals(EncodedStrings.EncodedText105, StringComparison.OrdinalIgnoreCase)) 
                            || tag.Equals(EncodedStrings.EncodedText112, StringComparison.OrdinalIgnoreCase)) 
                            || tag.Equals(EncodedStrings.EncodedText111, StringComparison.OrdinalIgnoreCase)) 
                            || tag.Equals(EncodedStrings.EncodedText106, StringComparison.OrdinalIgnoreCase)) 
                            || tag.Equals(EncodedStrings.EncodedText109, StringComparison.OrdinalIgnoreCase)) 
                            || tag.Equals(EncodedStrings.EncodedText107, StringComparison.OrdinalIgnoreCase)) 
                            || tag.Equals(EncodedStrings.EncodedText108, StringComparison.OrdinalIgnoreCase))) {
                int fourDigits;
                if ((value is string)) {
                    // Convert.ToInt32 parses with the current culture, unlike FormatValue's
                    // invariant parse. It throws FormatException or OverflowException on bad text.
                    fourDigits = System.Convert.ToInt32((string)(value));
                }
                else {
                    if ((value is int)) {
                        fourDigits = ((int)(value));
                    }
                    else {
                        return null;
                    }
                }
                if ((fourDigits < 0)) {
                    return null;
                }
                // int.ToString() gives plain decimal digits, which are left-padded to four
                // characters. A result still longer than four, 10000 or more, is rejected. For
                // example, 75 is padded from two characters up to four, and 12345 gives null.
                encoded = fourDigits.ToString();
                for (; (encoded.Length < 4); encoded = (StringTable.Decode(-1170984096) + encoded)) {
                }
                if ((encoded.Length > 4)) {
                    return null;
                }
            }
            else {
                // One tag takes two decimal digits. Values 0 to 99 pass and are padded to two
                // characters; 100 or more gives null.
                if (tag.Equals(EncodedStrings.EncodedText158, StringComparison.OrdinalIgnoreCase)) {
                    int twoDigits;
                    if ((value is string)) {
                        twoDigits = System.Convert.ToInt32((string)(value));
                    }
                    else {
                        if ((value is int)) {
                            twoDigits = ((int)(value));
                        }
                        else {
                            return null;
                        }
                    }
                    if ((twoDigits < 0)) {
                        return null;
                    }
                    encoded = twoDigits.ToString();
                    for (; (encoded.Length < 2); encoded = (StringTable.Decode(-1170984096) + encoded)) {
                    }
                    if ((encoded.Length > 2)) {
                        return null;
                    }
                }
                else {
                    // This tag uses FormatValue's integer formatting, which already pads to an
                    // even length. A result longer than four characters is rejected, and a shorter
                    // one is padded up to exactly four.
                    if (tag.Equals(EncodedStrings.EncodedText078, StringComparison.OrdinalIgnoreCase)) {
                        encoded = MessageCodec.FormatValue(value, typeof(int));
                        if (((encoded == null) 
                                    || (encoded.Length > 4))) {
                            return null;
                        }
                        for (; (encoded.Length < 4); encoded = (StringTable.Decode(-1170984096) + encoded)) {
                        }
                    }
                    else {
                        // Four tags carry their string value verbatim. A non-string value makes
                        // FormatValue return null, so no field is produced.
                        if ((((tag.Equals(EncodedStrings.EncodedText154, StringComparison.OrdinalIgnoreCase) 
                                        || tag.Equals(EncodedStrings.EncodedText155, StringComparison.OrdinalIgnoreCase)) 
                                        || tag.Equals(EncodedStrings.EncodedText156, StringComparison.OrdinalIgnoreCase)) 
                                        || tag.Equals(EncodedStrings.EncodedText159, StringComparison.OrdinalIgnoreCase))) {
                            encoded = MessageCodec.FormatValue(value, typeof(string));
                        }
                        else {
                            // This tag carries the concatenated tag bytes of a DataElement array.
                            // An empty array gives null.
                            if (tag.Equals(EncodedStrings.EncodedText074, StringComparison.OrdinalIgnoreCase)) {
                                encoded = MessageCodec.FormatValue(value, typeof(DataElement[]));
                            }
                            else {
                                // Eighteen tags carry raw hex. The empty check matters for byte
                                // arrays: an empty array becomes "" in FormatValue without
                                // validation and is refused only here.
                                if ((((((((((((((((((tag.Equals(EncodedStrings.EncodedText051, StringComparison.OrdinalIgnoreCase) 
                                                || tag.Equals(EncodedStrings.EncodedText061, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText016, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText134, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText012, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText138, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText136, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText133, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText137, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText139, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText143, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText144, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText145, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText102, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText058, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText057, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText160, StringComparison.OrdinalIgnoreCase)) 
                                                || tag.Equals(EncodedStrings.EncodedText164, StringComparison.OrdinalIgnoreCase))) {
                                    encoded = MessageCodec.FormatValue(value, typeof(byte[]));
                                    if (((encoded == null) 
                                                || (encoded.Length == 0))) {
                                        return null;
                                    }
                                }
                                else {
                                    // The card-scheme tag is rendered by FormatValue's CardScheme
                                    // branch; any other value type or scheme gives null.
                                    if (tag.Equals(EncodedStrings.EncodedText168, StringComparison.OrdinalIgnoreCase)) {
                                        encoded = MessageCodec.FormatValue(value, typeof(CardScheme));
                                        if ((encoded == null)) {
                                            return null;
                                        }
                                    }
                                    else {
                                        // This tag is compared case-sensitively, unlike all the
                                        // others. It is encoded only when the value is a string
                                        // matching a decoded regular expression, and the matching
                                        // text is stored as its UTF-8 bytes in hex. A non-string
                                        // value leaves encoded null.
                                        if ((tag.Equals(EncodedStrings.EncodedText036) 
                                                    && (value is string))) {
                                            string text = ((string)(value));
                                            if ((!System.Text.RegularExpressions.Regex.Match(text, StringTable.Decode(-1170933863)).Success)) {
                                                return null;
                                            }
                                            encoded = MessageCodec.BytesToHex(System.Text.Encoding.UTF8.GetBytes(text));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // The length is the number of character pairs in the value, which for hex values is the
        // byte count. For the verbatim string tags it is half the character count, rounded down.
        if ((encoded != null)) {
            return (tag + (MessageCodec.LengthToHex((encoded.Length / 2)) + encoded));
        }
        return null;
    }
    /// <summary>
    /// Builds a transaction block of five tag-length-value fields in fixed order: amount, cashback,
    /// currency, decimal count and type. Any invalid input gives null instead of an exception,
    /// except where parsing throws. Currency and type are required; missing amounts fall back to a
    /// decoded default.
    /// </summary>
    internal static string BuildTransactionRecord(object amount, object cashbackAmount, object currencyCode, object transactionType) {
        if (((currencyCode == null) 
                    || (transactionType == null))) {
            return null;
        }
        TransactionType3 type;
        string typeCode;
        string amountText = string.Empty;
        // Only float, double, short, int, long and string are accepted, so decimal, for example,
        // gives null. ToString uses the current culture, and commas are replaced with dots so that
        // decimal-comma cultures give the same text.
        if ((amount != null)) {
            if (((((((amount is float) 
                            || (amount is double)) 
                            || (amount is short)) 
                            || (amount is int)) 
                            || (amount is long)) 
                            || (amount is string))) {
                amountText = (amount.ToString());
                amountText = amountText.Replace(',', '.');
            }
            else {
                return null;
            }
        }
        string cashbackText = string.Empty;
        // The cashback amount follows the same rules as the amount.
        if ((cashbackAmount != null)) {
            if (((((((cashbackAmount is float) 
                            || (cashbackAmount is double)) 
                            || (cashbackAmount is short)) 
                            || (cashbackAmount is int)) 
                            || (cashbackAmount is long)) 
                            || (cashbackAmount is string))) {
                cashbackText = (cashbackAmount.ToString());
                cashbackText = cashbackText.Replace(',', '.');
            }
            else {
                return null;
            }
        }
        string integerPart;
        string currency = string.Empty;
        // The currency string is used as it is, and a byte array is turned into uppercase hex. The
        // result must have one to four characters, is left-padded to four, and must be valid hex
        // after padding. A two-byte array, for example, gives four characters directly.
        if (((currencyCode is string) 
                    || (currencyCode is byte[]))) {
            if ((currencyCode is string)) {
                currency = ((string)(currencyCode));
            }
            else {
                if ((currencyCode is byte[])) {
                    currency = MessageCodec.BytesToHex(((byte[])(currencyCode)));
                }
                else {
                    return null;
                }
            }
            if ((currency == string.Empty)) {
                return null;
            }
            if ((currency.Length > 4)) {
                return null;
            }
            for (; (currency.Length < 4); currency = (StringTable.Decode(-1170984096) + currency)) {
            }
            if ((MessageCodec.IsValidHex(currency) == false)) {
                return null;
            }
        }
        else {
            return null;
        }
        // The type must be a TransactionType3 value. A boxed integer or another enum type gives
        // null.
        if ((transactionType is TransactionType3)) {
            type = ((TransactionType3)(transactionType));
        }
        else {
            return null;
        }
        // Absent amounts are replaced by a decoded default so that they pass through the same
        // pattern, parsing and padding as given ones.
        if ((amountText.Equals(string.Empty, StringComparison.OrdinalIgnoreCase) == true)) {
            amountText = StringTable.Decode(-1170984096);
        }
        if ((cashbackText.Equals(string.Empty, StringComparison.OrdinalIgnoreCase) == true)) {
            cashbackText = StringTable.Decode(-1170984096);
        }
        string record;
        string fraction;
        int decimals;
        // The lookup is case-sensitive, so the padded currency text must match a key exactly,
        // letter case included. An unknown currency code gives null.
        if ((MessageCodec.TagFormats.ContainsKey(currency) == true)) {
            decimals = MessageCodec.TagFormats[currency];
        }
        else {
            return null;
        }
        int dotIndex;
        string pattern = string.Empty;
        // The pattern is assembled from decoded fragments with the numbers 12 − decimals and
        // decimals; with 2 decimals those are 10 and 2. Codes with zero decimals use a separate
        // fixed decoded pattern. Both amount texts must match it.
        if ((decimals > 0)) {
            pattern = ((((StringTable.Decode(-1170933823) + (12 - decimals)) + StringTable.Decode(-1170933849)) + decimals) + StringTable.Decode(-1170933796));
        }
        else {
            pattern = StringTable.Decode(-1170933783);
        }
        if ((System.Text.RegularExpressions.Regex.Match(amountText, pattern).Success == false)) {
            return null;
        }
        if ((System.Text.RegularExpressions.Regex.Match(cashbackText, pattern).Success == false)) {
            return null;
        }
        // The parsed doubles are used only to test the sign. The record itself is built from the
        // text, so no floating-point rounding reaches the output.
        double amountValue = System.Double.Parse(amountText, System.Globalization.CultureInfo.InvariantCulture);
        double cashbackValue = System.Double.Parse(cashbackText, System.Globalization.CultureInfo.InvariantCulture);
        // For the default type and for SERVICES, TRANSFER, PAYMENT, REFUND and CASH, the amount
        // must be above zero. For CASHBACK only the cashback must be above zero. Every other type,
        // such as INQUIRY, VOID or REVERSAL, accepts zero amounts.
        if (((((((type == default(TransactionType3)) 
                            || (type == TransactionType3.SERVICES)) 
                            || (type == TransactionType3.TRANSFER)) 
                            || (type == TransactionType3.PAYMENT)) 
                            || (type == TransactionType3.REFUND)) 
                            || (type == TransactionType3.CASH))) {
            if ((amountValue <= 0)) {
                return null;
            }
        }
        else {
            if (((type == TransactionType3.CASHBACK) 
                        && (cashbackValue <= 0))) {
                return null;
            }
        }
        record = string.Empty;
        // Splits the text at the first occurrence of a decoded separator. Without one, the whole
        // text is the integer part and the fraction is empty.
        dotIndex = amountText.IndexOf(StringTable.Decode(-1170984362));
        integerPart = string.Empty;
        fraction = string.Empty;
        if ((dotIndex != -1)) {
            integerPart = amountText.Substring(0, dotIndex);
            fraction = amountText.Substring((dotIndex + 1));
        }
        else {
            integerPart = amountText;
        }
        // Left-pads the integer part to 12 − decimals characters and right-pads the fraction to
        // decimals characters, giving twelve characters when neither part is already longer. For
        // example, with 2 decimals, "12.5" becomes a ten-character "12" and a two-character "5".
        // The loops only lengthen, never cut.
        for (; (integerPart.Length < (12 - decimals)); integerPart = (StringTable.Decode(-1170984096) + integerPart)) {
        }
        for (; (fraction.Length < decimals); fraction = (fraction + StringTable.Decode(-1170984096))) {
        }
        amountText = (integerPart + fraction);
        // The amount field carries twelve characters whenever neither part exceeded its width,
        // which gives LengthToHex a length of 6.
        record = (record 
                    + (EncodedStrings.EncodedText008 
                        + (MessageCodec.LengthToHex((amountText.Length / 2)) + amountText)));
        // The cashback text goes through the same split and padding with the same widths.
        dotIndex = cashbackText.IndexOf(StringTable.Decode(-1170984362));
        integerPart = string.Empty;
        fraction = string.Empty;
        if ((dotIndex != -1)) {
            integerPart = cashbackText.Substring(0, dotIndex);
            fraction = cashbackText.Substring((dotIndex + 1));
        }
        else {
            integerPart = cashbackText;
        }
        for (; (integerPart.Length < (12 - decimals)); integerPart = (StringTable.Decode(-1170984096) + integerPart)) {
        }
        for (; (fraction.Length < decimals); fraction = (fraction + StringTable.Decode(-1170984096))) {
        }
        cashbackText = (integerPart + fraction);
        record = (record 
                    + (EncodedStrings.EncodedText009 
                        + (MessageCodec.LengthToHex((cashbackText.Length / 2)) + cashbackText)));
        // The currency field always holds four characters, so its length is 2.
        record = (record 
                    + (EncodedStrings.EncodedText004 
                        + (MessageCodec.LengthToHex((currency.Length / 2)) + currency)));
        // This field's value is the currency's decimal count from TagFormats, rendered by
        // FormatValue's integer branch. The typeCode variable holds it only until the real type
        // code is chosen below.
        typeCode = MessageCodec.FormatValue(decimals, typeof(int));
        record = (record 
                    + (EncodedStrings.EncodedText006 
                        + (MessageCodec.LengthToHex((typeCode.Length / 2)) + typeCode)));
        // Maps each type to a decoded code. Any type not listed gets an empty value, so its field
        // is still emitted with length zero. The default type shares its table entry with TAP, and
        // CASHBACK with INSERT.
        if ((type == default(TransactionType3))) {
            typeCode = StringTable.Decode(-1170977969);
        }
        else {
            if ((type == TransactionType3.SERVICES)) {
                typeCode = StringTable.Decode(-1170957901);
            }
            else {
                if ((type == TransactionType3.CASHBACK)) {
                    typeCode = StringTable.Decode(-1170977996);
                }
                else {
                    if ((type == TransactionType3.INQUIRY)) {
                        typeCode = StringTable.Decode(-1170977967);
                    }
                    else {
                        if ((type == TransactionType3.TRANSFER)) {
                            typeCode = StringTable.Decode(-1170956046);
                        }
                        else {
                            if ((type == TransactionType3.PAYMENT)) {
                                typeCode = StringTable.Decode(-1170933768);
                            }
                            else {
                                if ((type == TransactionType3.REFUND)) {
                                    typeCode = StringTable.Decode(-1170933773);
                                }
                                else {
                                    if ((type == TransactionType3.CASH)) {
                                        typeCode = StringTable.Decode(-1170934774);
                                    }
                                    else {
                                        if ((type == TransactionType3.VOID)) {
                                            typeCode = StringTable.Decode(-1170950555);
                                        }
                                        else {
                                            if ((type == TransactionType3.REVERSAL)) {
                                                typeCode = StringTable.Decode(-1170934779);
                                            }
                                            else {
                                                typeCode = string.Empty;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // The type field comes last, completing the five concatenated fields.
        record = (record 
                    + (EncodedStrings.EncodedText007 
                        + (MessageCodec.LengthToHex((typeCode.Length / 2)) + typeCode)));
        return record;
    }
    /// <summary>
    /// XORs two hex strings byte by byte and returns the result as hex. Both inputs go through
    /// HexToBytes, so bad digits throw and an odd trailing character is dropped. The output is as
    /// long as the shorter input: bytes 0F 0F XORed with FF give the single byte F0.
    /// </summary>
    internal static string XorHex(string first, string second) {
        int index;
        byte[] secondBytes;
        byte[] firstBytes;
        int length;
        byte[] result = null;
        firstBytes = MessageCodec.HexToBytes(first);
        secondBytes = MessageCodec.HexToBytes(second);
        // An empty or one-character string decodes to zero bytes, which makes the result an empty
        // string.
        if (((firstBytes == null) 
                    || ((secondBytes == null) 
                        || ((firstBytes.Length == 0) 
                            || (secondBytes.Length == 0))))) {
            return string.Empty;
        }
        length = firstBytes.Length;
        if ((secondBytes.Length < length)) {
            length = secondBytes.Length;
        }
        result = new byte[length];
        for (index = 0; (index < length); index++) {
            result[index] = ((byte)((firstBytes[index] ^ secondBytes[index]) 
                        + 0));
        }
        return MessageCodec.BytesToHex(result);
    }
    /// <summary>
    /// Splits a run of concatenated BER-TLV tag bytes into separate tags, each returned as hex. The
    /// continuation counter records whether a multi-byte tag is open.
    /// </summary>
    internal static System.Collections.Generic.List<string> SplitTlvTags(string hex) {
        int continuation;
        int index;
        byte[] data;
        string current;
        System.Collections.Generic.List<string> tags = new System.Collections.Generic.List<string>();
        data = MessageCodec.HexToBytes(hex);
        index = 0;
        continuation = 0;
        current = string.Empty;
        for (; (index < data.Length); index++) {
            current = (current + MessageCodec.ByteToHex(data[index]));
            // A first byte whose low five bits are all set (value & 0x1F equals 0x1F) opens a
            // multi-byte tag.
            if (((continuation == 0) 
                        && ((data[index] 
                                & 31) == 31))) {
                continuation++;
            }
            else {
                // While a tag is open, each byte with the top bit set continues it, and the first
                // byte without that bit closes it. For example, the bytes 9F 02 5A give two tags,
                // the bytes 9F 02 and the byte 5A.
                if (((continuation > 0) 
                            && ((data[index] 
                                & 128) == 128))) {
                    continuation++;
                }
                else {
                    // Single-byte tags and the closing byte of a multi-byte tag both end up here.
                    // Bytes of a tag still open when the input ends are not added to the list.
                    tags.Add(current);
                    current = string.Empty;
                    continuation = 0;
                }
            }
        }
        return tags;
    }
    /// <summary>
    /// Checks the key-record fields first by hex-character length, then by content. The required
    /// byte sizes are 1, 5, 1 or 3, 20, 2 and 1. Checksum's 20 bytes match the size of
    /// ComputeSha1Digest's SHA-1 output.
    /// </summary>
    internal static bool IsValidCardRecord(CapkRecord record) {
        if ((record.HashAlgorithm.Length != 2)) {
            return false;
        }
        if ((record.Rid.Length != 10)) {
            return false;
        }
        // The exponent may be one byte or three bytes, so 2 or 6 hex characters.
        if (((record.Exponent.Length != 2) 
                    && (record.Exponent.Length != 6))) {
            return false;
        }
        if ((record.Checksum.Length != 40)) {
            return false;
        }
        if ((record.ExpiryDate.Length != 4)) {
            return false;
        }
        if ((record.Index.Length != 2)) {
            return false;
        }
        if ((MessageCodec.IsValidHex(record.HashAlgorithm) == false)) {
            return false;
        }
        if ((MessageCodec.IsValidHex(record.Rid) == false)) {
            return false;
        }
        if ((MessageCodec.IsValidHex(record.Exponent) == false)) {
            return false;
        }
        if ((MessageCodec.IsValidHex(record.Checksum) == false)) {
            return false;
        }
        if ((MessageCodec.IsValidHex(record.ExpiryDate) == false)) {
            return false;
        }
        if ((MessageCodec.IsValidHex(record.Index) == false)) {
            return false;
        }
        // Modulus has no length rule, but it must be non-empty, even-length hex. The other fields
        // throw NullReferenceException on .Length if null, whereas a null Modulus just makes
        // IsValidHex return false.
        if ((MessageCodec.IsValidHex(record.Modulus) == false)) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Checks the values of known keys and ignores every other key; it does not require any key to
    /// be present, so an empty dictionary returns true. Keys are sorted first, but every failure
    /// returns false at once, so the order changes only which bad key stops the loop, not the
    /// result.
    /// </summary>
    internal static bool HasRequiredFields(System.Collections.Generic.Dictionary<string, string> fields) {
        bool checkLength;
        int byteCount = 1;
        string value = string.Empty;
        System.Collections.Generic.List<string> keys = fields.Keys.ToList();
        keys.Sort();
        foreach (string key in keys) {
            value = fields[key];
            checkLength = false;
            // Six keys have fixed byte sizes, 1, 5, 1, 20, 2 and 1. Each value must be exactly
            // twice that many hex characters; the 5-byte key, for example, needs 10.
            if (key.Equals(StringTable.Decode(-1170952603), StringComparison.OrdinalIgnoreCase)) {
                byteCount = 1;
                checkLength = true;
            }
            else {
                if (key.Equals(StringTable.Decode(-1170952609), StringComparison.OrdinalIgnoreCase)) {
                    byteCount = 5;
                    checkLength = true;
                }
                else {
                    if (key.Equals(StringTable.Decode(-1170939564), StringComparison.OrdinalIgnoreCase)) {
                        byteCount = 1;
                        checkLength = true;
                    }
                    else {
                        if (key.Equals(StringTable.Decode(-1170939547), StringComparison.OrdinalIgnoreCase)) {
                            byteCount = 20;
                            checkLength = true;
                        }
                        else {
                            if (key.Equals(StringTable.Decode(-1170939534), StringComparison.OrdinalIgnoreCase)) {
                                byteCount = 2;
                                checkLength = true;
                            }
                            else {
                                if (key.Equals(StringTable.Decode(-1170952599), StringComparison.OrdinalIgnoreCase)) {
                                    byteCount = 1;
                                    checkLength = true;
                                }
                                else {
                                    // One more key has no size limit but must be non-empty,
                                    // even-length hex.
                                    if ((key.Equals(StringTable.Decode(-1170939505), StringComparison.OrdinalIgnoreCase) 
                                                && (!MessageCodec.IsValidHex(value)))) {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // A null value for a size-checked key throws NullReferenceException on .Length.
            if (checkLength) {
                if (((value.Length != (byteCount * 2)) 
                            || (!MessageCodec.IsValidHex(value)))) {
                    return false;
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Concatenates the Rid, Index, Modulus and Exponent hex strings in that order, decodes them to
    /// bytes and hashes them with SHA-1. The 20-byte digest becomes a 40-character hex string, the
    /// length IsValidCardRecord requires of Checksum. A null field is treated as empty by string
    /// concatenation.
    /// </summary>
    internal static string ComputeSha1Digest(CapkRecord record) {
        string digest = (record.Rid + (record.Index + (record.Modulus + record.Exponent)));
        // If hex decoding or hashing throws, the catch keeps digest as the unhashed concatenation,
        // so the caller receives the input text instead of a digest.
        try {
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            digest = MessageCodec.BytesToHex(sha1.ComputeHash(MessageCodec.HexToBytes(digest)));
        }
        catch (Exception _) {
        }
        return digest;
    }
    /// <summary>
    /// ByteDecoder is this class under the name the wisepad code uses; BuildReplyPacket, with two bytes, gives the bytes of a bare reply
    /// packet (DerivedKeyProvider), the command byte, then the status byte.
    /// </summary>
    internal static byte[] BuildReplyPacket(byte command, byte status) {
        return new byte[] { command, status };
    }
    /// <summary>
    /// ParseHex, ToText and ToHex forward unchanged to HexToBytes, BytesToText and ByteToHex, with
    /// the same results and exceptions.
    /// </summary>
    internal static byte[] ParseHex(string hex) {
        return HexToBytes(hex);
    }
    internal static string ToText(byte[] data) {
        return BytesToText(data);
    }
    internal static string ToHex(byte value) {
        return ByteToHex(value);
    }
}
