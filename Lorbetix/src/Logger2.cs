/// <summary>
/// Writes the payload of each checked reader frame to the Logger.
/// </summary>
internal static class Logger2
{
    internal static void Record(byte[] data)
    {
        Logger.WriteLog(TlvCodec2.BytesToHex(data));
    }
}
