using System.Collections.Generic;

/// <summary>
/// Collection and string helpers of the reader layer. KeyValueHelper and DictionaryHelper
/// hold the same helpers under the names other parts use.
/// </summary>
internal static class StringUtil
{
    /// <summary>
    /// Puts the value under the key, replacing any earlier value.
    /// </summary>
    internal static void Put<T>(Dictionary<string, T> map, string key, T value)
    {
        map[key] = value;
    }

    /// <summary>
    /// The text from index start up to, not including, index end.
    /// </summary>
    internal static string Slice(string text, int start, int end)
    {
        return text.Substring(start, end - start);
    }

    /// <summary>
    /// The value under the key, or the type's default when the map or the key is missing.
    /// </summary>
    internal static T Get<T>(Dictionary<string, T> map, string key)
    {
        T value;
        if (map == null || key == null || !map.TryGetValue(key, out value))
        {
            return default(T);
        }
        return value;
    }

    internal static int GetCount(List<string> list)
    {
        return list.Count;
    }

    internal static string ItemAt(List<string> list, int index)
    {
        return list[index];
    }

    internal static int GetLength(string text)
    {
        return text.Length;
    }

    /// <summary>
    /// Ordinal equality; two nulls are equal.
    /// </summary>
    internal static bool IsEqual(string first, string second)
    {
        return string.Equals(first, second);
    }

    internal static T GetValue<T>(Dictionary<string, T> map, string key)
    {
        return Get(map, key);
    }

    internal static string GetItem(List<string> list, int index)
    {
        return ItemAt(list, index);
    }

    internal static bool AreEqual(string first, string second)
    {
        return IsEqual(first, second);
    }

    internal static bool EqualsText(string first, string second)
    {
        return IsEqual(first, second);
    }

    internal static bool SameText(string first, string second)
    {
        return IsEqual(first, second);
    }

    internal static bool Matches(string first, string second)
    {
        return IsEqual(first, second);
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
        return Slice(text, start, end);
    }

    internal static bool ContainsKey(Dictionary<string, object> map, string key)
    {
        return map.ContainsKey(key);
    }

    internal static void RemoveKey(Dictionary<string, object> map, string key)
    {
        map.Remove(key);
    }
}

internal static class KeyValueHelper
{
    internal static void PutText(Dictionary<string, string> map, string key, string value)
    {
        StringUtil.Put(map, key, value);
    }

    internal static string Substring(string text, int start, int end)
    {
        return StringUtil.Slice(text, start, end);
    }

    internal static T Get<T>(Dictionary<string, T> map, string key)
    {
        return StringUtil.Get(map, key);
    }

    internal static void Put<T>(Dictionary<string, T> map, string key, T value)
    {
        StringUtil.Put(map, key, value);
    }

    internal static bool AreEqual(string first, string second)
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
        return StringUtil.Get(map, key);
    }

    internal static void Set<T>(Dictionary<string, T> map, string key, T value)
    {
        StringUtil.Put(map, key, value);
    }
}

internal static class DictionaryHelper
{
    internal static void Put<T>(Dictionary<string, T> map, string key, T value)
    {
        StringUtil.Put(map, key, value);
    }

    internal static T Get<T>(Dictionary<string, T> map, string key)
    {
        return StringUtil.Get(map, key);
    }

    internal static string Substring(string text, int start, int end)
    {
        return StringUtil.Slice(text, start, end);
    }

    internal static bool AreEqual(string first, string second)
    {
        return StringUtil.AreEqual(first, second);
    }
}
