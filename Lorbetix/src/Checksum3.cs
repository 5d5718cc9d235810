/// <summary>
/// The check byte of the HID reports and of the encrypted card data: 85 minus the byte sum,
/// modulo 256, as UsbHidSession.CalculateChecksum computes it. ChecksumCalculator.Compute is the same
/// check under the wisepad name.
/// </summary>
internal static class Checksum3
{
    internal static byte Compute(byte[] data)
    {
        int sum = 0;
        foreach (byte b in data)
        {
            sum += b;
        }
        return (byte)((85 - sum) & 255);
    }
}

internal static class ChecksumCalculator
{
    internal static byte Compute(byte[] data)
    {
        return Checksum3.Compute(data);
    }
}
