/// <summary>
/// The emvswipe name of the hex and text helpers of MessageCodec: btf is HexToBytes or ByteToHex by
/// its argument, btg is BytesToText and hfb is BytesToHex.
/// </summary>
internal static class ByteConverter
{
    /// <summary>
    /// The emvswipe session the helpers serve, set when DeviceSession2 is made.
    /// </summary>
    internal static DeviceSession2 bte;

    internal static byte[] btf(string hex)
    {
        return MessageCodec.HexToBytes(hex);
    }

    internal static string btf(byte value)
    {
        return MessageCodec.ByteToHex(value);
    }

    internal static string btg(byte[] data)
    {
        return MessageCodec.BytesToText(data);
    }

    internal static string hfb(byte[] data)
    {
        return MessageCodec.BytesToHex(data);
    }
}
