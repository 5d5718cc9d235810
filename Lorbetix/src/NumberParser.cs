internal sealed class NumberParser
{
    public NumberParser()
    {
    }

    internal static double ParseDouble(string text)
    {
        // Parses with the current culture's decimal separator; null text returns 0 instead of
        // throwing.
        return System.Convert.ToDouble(text);
    }
}
