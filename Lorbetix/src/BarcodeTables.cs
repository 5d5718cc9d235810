using System.Collections.Generic;

/// <summary>
/// The Code 39 and Code 128 tables of getBarcodeCommand. Each pattern is a string of modules, 1 for
/// a bar and 0 for a space, ready to be packed 8 modules to a byte. Code 39 uses one narrow module
/// and two wide ones, 12 modules a character. Code 128 patterns are 11 modules, the stop 13, and the
/// indexes are the values of code set B.
/// </summary>
internal static class BarcodeTables
{
    /// <summary>
    /// The 43 Code 39 data characters in symbology order; a character's place is its index.
    /// </summary>
    private const string Code39Characters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";

    internal static readonly string[] Code39Patterns = new string[]
    {
"101001101101", "110100101011", "101100101011", "110110010101", "101001101011",
        "110100110101", "101100110101", "101001011011", "110100101101", "101100101101",
        "110101001011", "101101001011", "110110100101", "101011001011", "110101100101",
        "101101100101", "101010011011", "110101001101", "101101001101", "101011001101",
        "110101010011", "101101010011", "110110101001", "101011010011", "110101101001",
        "101101101001", "101010110011", "110101011001", "101101011001", "101011011001",
        "110010101011", "100110101011", "110011010101", "100101101011", "110010110101",
        "100110110101", "100101011011", "110010101101", "100110101101", "100100100101",
        "100100101001", "100101001001", "101001001001"
    };

    /// <summary>
    /// Values 0 to 106: 0 to 95 the characters, then the control codes, the three start codes
    /// (103 to 105) and the stop (106). The check symbol is looked up here by its value too.
    /// </summary>
    internal static readonly string[] Code128Patterns = new string[]
    {
        "11011001100", "11001101100", "11001100110", "10010011000", "10010001100", "10001001100",
        "10011001000", "10011000100", "10001100100", "11001001000", "11001000100", "11000100100",
        "10110011100", "10011011100", "10011001110", "10111001100", "10011101100", "10011100110",
        "11001110010", "11001011100", "11001001110", "11011100100", "11001110100", "11101101110",
        "11101001100", "11100101100", "11100100110", "11101100100", "11100110100", "11100110010",
        "11011011000", "11011000110", "11000110110", "10100011000", "10001011000", "10001000110",
        "10110001000", "10001101000", "10001100010", "11010001000", "11000101000", "11000100010",
        "10110111000", "10110001110", "10001101110", "10111011000", "10111000110", "10001110110",
        "11101110110", "11010001110", "11000101110", "11011101000", "11011100010", "11011101110",
        "11101011000", "11101000110", "11100010110", "11101101000", "11101100010", "11100011010",
        "11101111010", "11001000010", "11110001010", "10100110000", "10100001100", "10010110000",
        "10010000110", "10000101100", "10000100110", "10110010000", "10110000100", "10011010000",
        "10011000010", "10000110100", "10000110010", "11000010010", "11001010000", "11110111010",
        "11000010100", "10001111010", "10100111100", "10010111100", "10010011110", "10111100100",
        "10011110100", "10011110010", "11110100100", "11110010100", "11110010010", "11011011110",
        "11011110110", "11110110110", "10101111000", "10100011110", "10001011110", "10111101000",
        "10111100010", "11110101000", "11110100010", "10111011110", "10111101110", "11101011110",
        "11110101110", "11010000100", "11010010000", "11010011100", "1100011101011"
    };

    internal static readonly Dictionary<char, int> Code39Indexes = BuildCode39Indexes();

    internal static readonly Dictionary<char, int> Code128Indexes = BuildCode128Indexes();

    private static Dictionary<char, int> BuildCode39Indexes()
    {
        Dictionary<char, int> indexes = new Dictionary<char, int>();
        for (int i = 0; i < Code39Characters.Length; i++)
        {
            indexes[Code39Characters[i]] = i;
        }
        return indexes;
    }

    /// <summary>
    /// Code set B holds characters 32 to 127, each at its character code minus 32.
    /// </summary>
    private static Dictionary<char, int> BuildCode128Indexes()
    {
        Dictionary<char, int> indexes = new Dictionary<char, int>();
        for (int code = 32; code <= 127; code++)
        {
            indexes[(char)code] = code - 32;
        }
        return indexes;
    }
}
