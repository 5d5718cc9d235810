/// <summary>
/// Null-safe helpers of the BBDevice and wisepad code. exi tells whether two strings are equal.
/// </summary>
internal static class DictionaryHelper2
{
    internal static bool exi(string first, string second)
    {
        return string.Equals(first, second);
    }
}
