using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// DeviceSession2's input checks: hex text, a map or key record whose values are all hex,
/// and the tags of a tag list (split as PaymentTerminal splits them).
/// </summary>
internal static class InputValidator
{
    /// <summary>Only hex digits, at least one; an odd count is allowed (the callers pad it).</summary>
    internal static bool IsHex(string text)
    {
        return !string.IsNullOrEmpty(text) && text.All(Uri.IsHexDigit);
    }

    internal static bool AllValuesHex(Dictionary<string, string> values)
    {
        return values.Values.All(IsHex);
    }

    internal static bool AllFieldsHex(CardData record)
    {
        return new[] { record.DataField01, record.DataField02, record.DataField03, record.DataField04, record.DataField05, record.DataField06, record.DataField07 }.All(IsHex);
    }

    internal static List<string> SplitTags(string tlv)
    {
        return MessageCodec.SplitTlvTags(tlv);
    }
}
