/// <summary>
/// The reader frame check byte: the LRC, every byte XORed together. Compute and ComputeLrc are one method
/// under the names CardReaderController and UsbHidReader use.
/// </summary>
internal static class Checksum2
{
    internal static byte Compute(byte[] data)
    {
        byte lrc = 0;
        foreach (byte b in data)
        {
            lrc ^= b;
        }
        return lrc;
    }

    internal static byte ComputeLrc(byte[] data)
    {
        return Compute(data);
    }
}
