/// <summary>
/// The facade's name for IntegerParser.ParseInt: a decimal text as an int.
/// </summary>
internal static class IntParser
{
    internal static int Parse(string text)
    {
        return IntegerParser.ParseInt(text);
    }
}
