/// <summary>
/// Thin wrappers over Convert.ToInt32, for decimal text and for text in base 2, 8, 10 or 16.
/// </summary>
internal sealed class IntegerParser
{
    public IntegerParser()
    {
    }

    internal static int ParseIntWithBase(string text, int fromBase)
    {
        return System.Convert.ToInt32(text, fromBase);
    }

    internal static int ParseInt(string text)
    {
        return System.Convert.ToInt32(text);
    }
}
