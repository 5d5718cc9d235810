/// <summary>
/// Stand-in for the code's table of hidden strings, whose class and data are not in the tree. It
/// decodes nothing: each key gives an opaque placeholder made from the key alone, the same on every
/// call. The placeholder is even-length uppercase hex shaped as a primitive multi-byte BER-TLV tag
/// (DF, then the key's 32 bits in 7-bit groups with bit 8 set on all but the last group), so code
/// that takes it as hex or as a TLV tag keeps working. Code that pads an odd-length string with a
/// looked-up string until the length is even never finishes with it.
/// </summary>
internal static class StringTable
{
    internal static string GetString(int key)
    {
        uint bits = (uint)key;
        System.Text.StringBuilder text = new System.Text.StringBuilder("DF", 12);
        for (int shift = 28; shift >= 0; shift -= 7)
        {
            text.Append((((bits >> shift) & 0x7F) | (shift > 0 ? 0x80u : 0u)).ToString("X2"));
        }
        return text.ToString();
    }

    internal static string Get(int key)
    {
        return GetString(key);
    }

    internal static string fns(int key)
    {
        return GetString(key);
    }

    internal static string Decode(int key)
    {
        return GetString(key);
    }
}
