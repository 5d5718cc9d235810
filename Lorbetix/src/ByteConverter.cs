/// <summary>
/// The emvswipe name of the hex and text helpers of MessageCodec.
/// </summary>
internal static class ByteConverter
{
    /// <summary>
    /// The emvswipe session the helpers serve, set when DeviceSession2 is made.
    /// </summary>
    internal static DeviceSession2 Session;

    internal static byte[] HexToBytes(string hex)
    {
        return MessageCodec.HexToBytes(hex);
    }

    internal static string ByteToHex(byte value)
    {
        return MessageCodec.ByteToHex(value);
    }

    internal static string BytesToText(byte[] data)
    {
        return MessageCodec.BytesToText(data);
    }

    internal static string BytesToHex(byte[] data)
    {
        return MessageCodec.BytesToHex(data);
    }
}
