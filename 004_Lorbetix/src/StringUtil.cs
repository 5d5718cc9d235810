using System.Collections.Generic;

/// <summary>
/// Collection and string helpers of the reader layer. KeyValueHelper.aby and DictionaryHelper.eua
/// are the same helpers under the names other parts use.
/// </summary>
internal static class StringUtil
{
    /// <summary>
    /// Puts the value under the key, replacing any earlier value.
    /// </summary>
    internal static void foz(Dictionary<string, string> map, string key, string value)
    {
        map[key] = value;
    }

    /// <summary>
    /// The text from index start up to, not including, index end.
    /// </summary>
    internal static string foz(string text, int start, int end)
    {
        return text.Substring(start, end - start);
    }
}

internal static class KeyValueHelper
{
    internal static void aby(Dictionary<string, string> map, string key, string value)
    {
        StringUtil.foz(map, key, value);
    }

    internal static string aby(string text, int start, int end)
    {
        return StringUtil.foz(text, start, end);
    }
}

internal static class DictionaryHelper
{
    internal static void eua(Dictionary<string, string> map, string key, string value)
    {
        StringUtil.foz(map, key, value);
    }

    internal static string eua(string text, int start, int end)
    {
        return StringUtil.foz(text, start, end);
    }
}
