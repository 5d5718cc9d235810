/// <summary>
/// Brings a text to Unicode normalization form C, so composed and decomposed characters are sent
/// the same way.
/// </summary>
internal static class TextNormalizer
{
    internal static string Normalize(string text)
    {
        return text.Normalize();
    }
}
