/// <summary>
/// Reads "true" or "false", in any case, as a bool. Any other text throws.
/// </summary>
internal static class BoolParser
{
    internal static bool Parse(string text)
    {
        return bool.Parse(text);
    }
}
