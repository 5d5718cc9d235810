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
    internal static void foz<T>(Dictionary<string, T> map, string key, T value)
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

    /// <summary>
    /// The value under the key, or the type's default when the map or the key is missing.
    /// </summary>
    internal static T foz<T>(Dictionary<string, T> map, string key)
    {
        T value;
        if (map == null || key == null || !map.TryGetValue(key, out value))
        {
            return default(T);
        }
        return value;
    }

    internal static int foz(List<string> list)
    {
        return list.Count;
    }

    internal static string foz(List<string> list, int index)
    {
        return list[index];
    }

    internal static int foz(string text)
    {
        return text.Length;
    }

    /// <summary>
    /// Ordinal equality; two nulls are equal.
    /// </summary>
    internal static bool foz(string first, string second)
    {
        return string.Equals(first, second);
    }

    internal static T GetValue<T>(Dictionary<string, T> map, string key)
    {
        return foz(map, key);
    }

    internal static string GetItem(List<string> list, int index)
    {
        return foz(list, index);
    }

    internal static bool AreEqual(string first, string second)
    {
        return foz(first, second);
    }

    internal static bool EqualsText(string first, string second)
    {
        return foz(first, second);
    }

    internal static bool fpa(string first, string second)
    {
        return foz(first, second);
    }

    internal static bool Matches(string first, string second)
    {
        return foz(first, second);
    }

    /// <summary>
    /// The length of the text, 0 for null.
    /// </summary>
    internal static int SafeLength(string text)
    {
        return text == null ? 0 : text.Length;
    }

    internal static string Substring(string text, int start, int end)
    {
        return foz(text, start, end);
    }

    internal static bool hkq(Dictionary<string, object> map, string key)
    {
        return map.ContainsKey(key);
    }

    internal static void hkr(Dictionary<string, object> map, string key)
    {
        map.Remove(key);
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

    internal static T aby<T>(Dictionary<string, T> map, string key)
    {
        return StringUtil.foz(map, key);
    }

    internal static void aby<T>(Dictionary<string, T> map, string key, T value)
    {
        StringUtil.foz(map, key, value);
    }

    internal static bool aby(string first, string second)
    {
        return StringUtil.AreEqual(first, second);
    }
}

/// <summary>
/// DeviceController's name for the same map getter and setter.
/// </summary>
internal static class DictionaryHelper3
{
    internal static T Get<T>(Dictionary<string, T> map, string key)
    {
        return StringUtil.foz(map, key);
    }

    internal static void Set<T>(Dictionary<string, T> map, string key, T value)
    {
        StringUtil.foz(map, key, value);
    }
}

internal static class DictionaryHelper
{
    internal static void eua<T>(Dictionary<string, T> map, string key, T value)
    {
        StringUtil.foz(map, key, value);
    }

    internal static T eua<T>(Dictionary<string, T> map, string key)
    {
        return StringUtil.foz(map, key);
    }

    internal static string eua(string text, int start, int end)
    {
        return StringUtil.foz(text, start, end);
    }

    internal static bool eua(string first, string second)
    {
        return StringUtil.AreEqual(first, second);
    }
}
