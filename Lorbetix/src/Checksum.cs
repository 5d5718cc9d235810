/// <summary>
/// The check value of a hex payload, as two uppercase hex digits: the LRC (Checksum2) of its
/// bytes.
/// </summary>
internal static class Checksum
{
    internal static string Compute(string hex)
    {
        return Checksum2.Compute(TlvCodec2.HexStringToBytes(hex)).ToString("X2");
    }
}
