/// <summary>
/// Compares a reader command code with a known one.
/// </summary>
internal static class TlvParser2
{
    internal static bool Matches(byte[] code, byte[] known)
    {
        return code != null && known != null && System.Linq.Enumerable.SequenceEqual(code, known);
    }
}
