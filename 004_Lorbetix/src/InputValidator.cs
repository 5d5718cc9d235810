using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// DeviceSession2's input checks: hex text (hkc), a map or key record whose values are all hex
/// (fnh), and the tags of a tag list (hkd, split as PaymentTerminal splits them).
/// </summary>
internal static class InputValidator
{
    /// <summary>Only hex digits, at least one; an odd count is allowed (the callers pad it).</summary>
    internal static bool hkc(string text)
    {
        return !string.IsNullOrEmpty(text) && text.All(Uri.IsHexDigit);
    }

    internal static bool fnh(Dictionary<string, string> values)
    {
        return values.Values.All(hkc);
    }

    internal static bool fnh(CardData record)
    {
        return new[] { record.DataField01, record.DataField02, record.DataField03, record.DataField04, record.DataField05, record.DataField06, record.DataField07 }.All(hkc);
    }

    internal static List<string> hkd(string tlv)
    {
        return MessageCodec.SplitTlvTags(tlv);
    }
}
