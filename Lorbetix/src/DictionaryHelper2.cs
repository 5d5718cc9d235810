using System.Collections.Generic;

/// <summary>
/// Null-safe helpers of the BBDevice and wisepad code.
/// </summary>
internal static class DictionaryHelper2
{
    internal static bool EqualsOrdinal(string first, string second)
    {
        return string.Equals(first, second);
    }

    internal static bool TextEquals(string first, string second)
    {
        return EqualsOrdinal(first, second);
    }

    internal static bool AreEqual(string first, string second)
    {
        return EqualsOrdinal(first, second);
    }

    internal static bool StringEquals(string first, string second)
    {
        return EqualsOrdinal(first, second);
    }

    internal static bool isEqual(string first, string second)
    {
        return EqualsOrdinal(first, second);
    }

    /// <summary>
    /// The value under the key, or the type's default when the map or the key is missing.
    /// </summary>
    internal static T Get<T>(Dictionary<string, T> map, string key)
    {
        return StringUtil.Get(map, key);
    }

    internal static T GetValue<T>(Dictionary<string, T> map, string key)
    {
        return StringUtil.Get(map, key);
    }

    internal static T getValue<T>(Dictionary<string, T> map, string key)
    {
        return StringUtil.Get(map, key);
    }

    /// <summary>
    /// Puts the value under the key, replacing any earlier value.
    /// </summary>
    internal static void Put<T>(Dictionary<string, T> map, string key, T value)
    {
        StringUtil.Put(map, key, value);
    }

    internal static void PutValue<T>(Dictionary<string, T> map, string key, T value)
    {
        StringUtil.Put(map, key, value);
    }

    internal static void SetValue<T>(Dictionary<string, T> map, string key, T value)
    {
        StringUtil.Put(map, key, value);
    }

    internal static void setValue<T>(Dictionary<string, T> map, string key, T value)
    {
        StringUtil.Put(map, key, value);
    }

    /// <summary>
    /// Whether the map holds the key, whatever its value.
    /// </summary>
    internal static bool Contains<T>(Dictionary<string, T> map, string key)
    {
        return map.ContainsKey(key);
    }

    internal static bool HasKey<T>(Dictionary<string, T> map, string key)
    {
        return Contains(map, key);
    }

    internal static bool ContainsKey<T>(Dictionary<string, T> map, string key)
    {
        return Contains(map, key);
    }

    internal static bool containsKey<T>(Dictionary<string, T> map, string key)
    {
        return Contains(map, key);
    }

    /// <summary>
    /// Whether the key is present with a value other than null.
    /// </summary>
    internal static bool HasValue<T>(Dictionary<string, T> map, string key)
    {
        return Contains(map, key) && map[key] != null;
    }

    internal static void Remove<T>(Dictionary<string, T> map, string key)
    {
        map.Remove(key);
    }

    internal static int getSize<K, V>(Dictionary<K, V> map)
    {
        return map.Count;
    }

    /// <summary>
    /// A key in the form the decoded tag maps use: TlvParser.DecodeToTagMap upper-cases its tags.
    /// </summary>
    internal static string toTagKey(string key)
    {
        return key.ToUpper();
    }

    internal static int Length(string text)
    {
        return StringUtil.GetLength(text);
    }

    internal static int GetLength(string text)
    {
        return StringUtil.GetLength(text);
    }

    /// <summary>
    /// The text from index start up to, not including, index end.
    /// </summary>
    internal static string Substring(string text, int start, int end)
    {
        return StringUtil.Slice(text, start, end);
    }

    internal static string Slice(string text, int start, int end)
    {
        return StringUtil.Slice(text, start, end);
    }

    internal static string ItemAt(List<string> list, int index)
    {
        return StringUtil.ItemAt(list, index);
    }

    internal static string GetList(List<string> list, int index)
    {
        return StringUtil.ItemAt(list, index);
    }

    internal static int Count(List<string> list)
    {
        return StringUtil.GetCount(list);
    }

    internal static int CountList(List<string> list)
    {
        return StringUtil.GetCount(list);
    }

    internal static void AddList(List<string> list, string item)
    {
        list.Add(item);
    }

    /// <summary>
    /// Empties the list.
    /// </summary>
    internal static void RemoveList(List<string> list)
    {
        list.Clear();
    }

    /// <summary>
    /// The map as one line for the log: key=value pairs in braces, separated by commas. A null map
    /// gives an empty text.
    /// </summary>
    internal static string Format<K, V>(Dictionary<K, V> map)
    {
        if (map == null)
        {
            return string.Empty;
        }
        List<string> entries = new List<string>();
        foreach (KeyValuePair<K, V> entry in map)
        {
            entries.Add(entry.Key + "=" + entry.Value);
        }
        return "{" + string.Join(", ", entries) + "}";
    }

    internal static string ToText<K, V>(Dictionary<K, V> map)
    {
        return Format(map);
    }

    internal static string Describe<K, V>(Dictionary<K, V> map)
    {
        return Format(map);
    }

    internal static string Dump<K, V>(Dictionary<K, V> map)
    {
        return Format(map);
    }

    internal static string FormatMap<K, V>(Dictionary<K, V> map)
    {
        return Format(map);
    }

    internal static string dictionaryToString<K, V>(Dictionary<K, V> map)
    {
        return Format(map);
    }
}
