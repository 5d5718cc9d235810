/*
 * Decodes binary data in BER tag-length-value layout, given as hex text or bytes, into lists of
 * TlvNode entries. Each entry holds its tag, raw length bytes and value as hex, and constructed
 * entries carry parsed child lists. ParseHexNodes and ParseNodes wrap ParseNodesCore and turn
 * failures into null, which BuildFieldMap and BuildTagDictionary treat as an empty map.
 * BuildFieldMap files each top-level value under its tag and under a field name chosen from
 * StringTable by tag. FindNodeRecursive searches the whole tree, FindNodeByTag binary-searches one
 * sorted list, and EncodeLength writes a length back as hex.
 */
using TlvEntry = TlvNode;

internal sealed class TlvDecoder
{
    public TlvDecoder()
    {
    }

    /// <summary>
    /// Walks only the top-level entries, although the tag checks below can look into nested ones
    /// through FindNodeRecursive. Tags not listed below end up with just their two tag-named keys.
    /// </summary>
    internal static System.Collections.Generic.Dictionary<string, string> BuildFieldMap(string hex)
    {
        TlvEntry entry;
        string fieldName;
        System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
        System.Collections.Generic.List<TlvEntry> nodes = ParseHexNodes(hex);
        if (nodes == null)
        {
            return result;
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            entry = nodes[i];
            fieldName = string.Empty;
            // These two keys are written before any trimming or cutting below, so they keep the
            // value exactly as parsed.
            KeyValueHelper.PutText(result, entry.EntryTag.ToUpper(), entry.EntryValue.ToUpper());
            KeyValueHelper.PutText(result, entry.EntryTag.ToLower(), entry.EntryValue.ToUpper());
            if (entry.EntryTag.Equals(StringTable.fns(-1170958871), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170951754);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170958880), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170958853);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961920), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170961893);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961876), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170961881);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961844), System.StringComparison.OrdinalIgnoreCase))
            {
                // This tag has no fixed name. It takes the name tied to whichever of two other
                // tags exists anywhere in the tree, checking the first one first. If neither
                // exists, it gets no named key.
                if (FindNodeRecursive(nodes, StringTable.fns(-1170961849)) != null)
                {
                    fieldName = StringTable.fns(-1170961826);
                }
                else
                {
                    if (FindNodeRecursive(nodes, StringTable.fns(-1170961809)) == null)
                    {
                        continue;
                    }
                    fieldName = StringTable.fns(-1170961818);
                }
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170950532), System.StringComparison.OrdinalIgnoreCase) || entry.EntryTag.Equals(StringTable.fns(-1170961784), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170977848);
                // Removes the last character, one per pass, while the upper-cased value ends with
                // a StringTable suffix. The shortened value is written back onto the entry itself.
                while (entry.EntryValue.ToUpper().EndsWith(StringTable.fns(-1170961787)))
                {
                    entry.EntryValue = KeyValueHelper.Substring(entry.EntryValue, 0, entry.EntryValue.Length - 1);
                }
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961849), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170961763);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961809), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170961757);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961718), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170961723);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961705), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170961682);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961680), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170952044);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961653), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170961662);
                // The value of this tag is also copied under a second StringTable key.
                KeyValueHelper.PutText(result, StringTable.fns(-1170988262), entry.EntryValue);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961632), System.StringComparison.OrdinalIgnoreCase) || entry.EntryTag.Equals(StringTable.fns(-1170961605), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170978714);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961612), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170978808);
                // Only what KeyValueHelper.Substring returns for start 0 and length 3 is stored
                // under the field name.
                entry.EntryValue = KeyValueHelper.Substring(entry.EntryValue, 0, 3);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961585), System.StringComparison.OrdinalIgnoreCase) || entry.EntryTag.Equals(StringTable.fns(-1170961594), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170978657);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961581), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170966366);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961558), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170978677);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961543), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170961548);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961510), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170987292);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961495), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170988194);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961500), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170966399);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961485), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170966305);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170961458), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170961445);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170952375), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170961415);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962418), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170962405);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962375), System.StringComparison.OrdinalIgnoreCase))
            {
                // Uses the same field name as the earlier cut-to-three tag, so when both tags
                // appear, both values go to PutText under one key.
                fieldName = StringTable.fns(-1170978808);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962382), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170962353);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962321), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170977819);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962312), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170962315);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170950555), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170962287);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962261), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170962268);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962228), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170962233);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962223), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170962200);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962191), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170962166);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962147), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170962136);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962115), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170962104);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962083), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170978647);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962090), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170978636);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962077), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170978605);
            }
            else if (entry.EntryTag.Equals(StringTable.fns(-1170962052), System.StringComparison.OrdinalIgnoreCase))
            {
                fieldName = StringTable.fns(-1170962057);
            }
            else
            {
                // Any tag not matched above is skipped here, so only the listed tags reach the
                // named-key write.
                if (!entry.EntryTag.Equals(StringTable.fns(-1170962032), System.StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                fieldName = StringTable.fns(-1170962005);
            }
            // Every path that reaches this point has set fieldName, so no value is filed under an
            // empty key.
            KeyValueHelper.PutText(result, fieldName, entry.EntryValue);
        }
        return result;
    }

    /// <summary>
    /// Flat map of top-level tags to values, both upper-cased. Children of constructed entries get
    /// no keys of their own; their bytes stay inside the parent's value.
    /// </summary>
    internal static System.Collections.Generic.Dictionary<string, string> BuildTagDictionary(string hex)
    {
        System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
        System.Collections.Generic.List<TlvEntry> nodes = ParseHexNodes(hex);
        if (nodes == null)
        {
            return result;
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            TlvEntry node = nodes[i];
            KeyValueHelper.PutText(result, node.EntryTag.ToUpper(), node.EntryValue.ToUpper());
        }
        return result;
    }

    /// <summary>
    /// Returns null when the text cannot be converted, such as null text or non-hex characters. An
    /// odd trailing character is dropped rather than rejected.
    /// </summary>
    internal static System.Collections.Generic.List<TlvEntry> ParseHexNodes(string hex)
    {
        try
        {
            return ParseNodesCore(HexStringToBytes(hex));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Byte-array form of ParseHexNodes: anything that escapes ParseNodesCore turns into null here.
    /// </summary>
    internal static System.Collections.Generic.List<TlvEntry> ParseNodes(byte[] data)
    {
        try
        {
            return ParseNodesCore(data);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Reads entries one after another until the data ends, a single zero tag byte appears, or a
    /// length is too large, and then sorts the list by TlvNode's ordering. Any exception, such as a
    /// multi-byte tag or length running past the end, stops parsing and keeps the entries read so
    /// far.
    /// </summary>
    private static System.Collections.Generic.List<TlvEntry> ParseNodesCore(byte[] data)
    {
        int offset = 0;
        int length = 0;
        byte[] tagBytes;
        byte[] lengthBytes;
        TlvEntry node;
        System.Collections.Generic.List<TlvEntry> nodes = new System.Collections.Generic.List<TlvEntry>();
        try
        {
            while (offset < data.Length)
            {
                byte[] valueBytes;
                int tagEnd;
                bool constructed;
                // Bit 0x20 of the first tag byte marks a constructed entry, whose value is parsed
                // again as a child list.
                if ((data[offset] & 32) == 32)
                {
                    constructed = true;
                }
                else
                {
                    constructed = false;
                }
                // When the low five bits are all set, the tag continues: following bytes with the
                // top bit set belong to it, and the first byte without that bit ends it. So 9F 02
                // is a two-byte tag and 9F 81 05 is a three-byte tag.
                if ((data[offset] & 31) == 31)
                {
                    tagEnd = offset + 1;
                    for (; (data[tagEnd] & 128) == 128; tagEnd++)
                    {
                    }
                    tagBytes = new byte[tagEnd - offset + 1];
                    System.Array.Copy(data, offset, tagBytes, 0, tagBytes.Length);
                    offset = offset + tagBytes.Length;
                }
                else
                {
                    tagBytes = new byte[1];
                    tagBytes[0] = data[offset];
                    offset++;
                    // A single-byte zero tag is treated as filler and ends parsing of this list.
                    if (tagBytes[0] == 0)
                    {
                        break;
                    }
                }
                // A tag with no byte left for its length is dropped, and the entries read so far
                // are returned.
                if (offset >= data.Length)
                {
                    return nodes;
                }
                // Long form: the low seven bits count the length bytes that follow, and
                // lengthBytes keeps this first byte too. For example, 82 01 00 is three bytes that
                // decode to 256.
                if ((data[offset] & 128) == 128)
                {
                    length = (data[offset] & 127) + 1;
                    lengthBytes = new byte[length];
                    System.Array.Copy(data, offset, lengthBytes, 0, lengthBytes.Length);
                    offset = offset + lengthBytes.Length;
                }
                else
                {
                    lengthBytes = new byte[1];
                    lengthBytes[0] = data[offset];
                    offset++;
                }
                length = DecodeLength(lengthBytes);
                // Lengths above 16777215, the largest three-byte value, stop parsing and return
                // the entries read so far.
                if (length > 16777215)
                {
                    return nodes;
                }
                // A value shorter than its declared length is cut to the bytes that remain; a
                // declared 10 with 4 bytes left gives a 4-byte value. EntryLength still holds the
                // declared length bytes.
                length = System.Math.Min(length, data.Length - offset);
                valueBytes = new byte[length];
                System.Array.Copy(data, offset, valueBytes, 0, valueBytes.Length);
                offset = offset + valueBytes.Length;
                node = new TlvEntry();
                node.EntryTag = System.BitConverter.ToString(tagBytes).Replace(StringTable.fns(-1170978182), string.Empty);
                node.EntryLength = System.BitConverter.ToString(lengthBytes).Replace(StringTable.fns(-1170978182), string.Empty);
                node.EntryValue = System.BitConverter.ToString(valueBytes).Replace(StringTable.fns(-1170978182), string.Empty);
                node.EntryConstructed = constructed;
                if (constructed)
                {
                    // Children come from their own ParseNodesCore call, which catches its own
                    // errors. A malformed child list therefore ends only that list, and the parent
                    // is still added.
                    node.EntryChildren = ParseNodesCore(valueBytes);
                }
                nodes.Add(node);
            }
            // FindNodeByTag's binary search depends on this order, which comes from TlvNode's
            // comparison.
            nodes.Sort();
        }
        catch (System.Exception)
        {
        }
        return nodes;
    }

    /// <summary>
    /// Turns length bytes into an int. Short form is the byte itself, so 0x45 gives 69. Long form
    /// joins the counted bytes big-endian, so 81 C8 gives 200 and 82 01 00 gives 256.
    /// </summary>
    private static int DecodeLength(byte[] lengthBytes)
    {
        if ((lengthBytes[0] & 128) == 128)
        {
            int count = lengthBytes[0] & 127;
            int value = 0;
            for (int i = 1; i < count + 1; i++)
            {
                value = value << 8;
                value = value | lengthBytes[i] & 255;
            }
            return value;
        }
        return lengthBytes[0] & 255;
    }

    /// <summary>
    /// Turns each pair of hex digits into one byte. Because the byte count is Length / 2, an odd
    /// final character is ignored. A pair that is not hex makes Convert.ToByte throw
    /// FormatException.
    /// </summary>
    private static byte[] HexStringToBytes(string hex)
    {
        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = System.Convert.ToByte(hex.Substring(i * 2, 2), 16);
        }
        return bytes;
    }

    /// <summary>
    /// Binary-searches one list, without descending into children, using a probe that carries only
    /// the tag. The list must be sorted by TlvNode's ordering, as ParseNodesCore leaves it. A miss
    /// returns a fresh empty TlvEntry rather than null.
    /// </summary>
    internal static TlvEntry FindNodeByTag(System.Collections.Generic.List<TlvEntry> nodes, string tag)
    {
        TlvEntry probe = new TlvEntry();
        probe.EntryTag = tag;
        int index = nodes.BinarySearch(probe);
        if (index >= 0)
        {
            probe = nodes[index];
        }
        else
        {
            probe = new TlvEntry();
        }
        return probe;
    }

    /// <summary>
    /// Depth-first search that ignores case and returns the first match. Each entry is checked
    /// before its children, and its children before its later siblings. Constructed entries must
    /// have EntryChildren set, which ParseNodesCore does.
    /// </summary>
    internal static TlvEntry FindNodeRecursive(System.Collections.Generic.List<TlvEntry> nodes, string tag)
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            TlvEntry node = nodes[i];
            if (node.EntryTag.ToUpper() == tag.ToUpper())
            {
                return node;
            }
            if (node.EntryConstructed)
            {
                TlvEntry child = FindNodeRecursive(node.EntryChildren, tag);
                if (child != null)
                {
                    return child;
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Writes a length as lowercase BER length hex. Below 128 it is the value alone; otherwise a
    /// byte of 0x80 plus the byte count goes in front. So 200 becomes 81c8 and 4096 becomes 821000.
    /// </summary>
    internal static string EncodeLength(int length)
    {
        string hex = System.Convert.ToString(length, 16);
        // Prefixes a StringTable string until the hex length is even, since the byte count below
        // is that length divided by two.
        while (hex.Length % 2 != 0)
        {
            hex = StringTable.fns(-1170984096) + hex;
        }
        if (length < 128)
        {
            return hex;
        }
        hex = System.Convert.ToString((hex.Length / 2) | 128, 16) + hex;
        return hex;
    }
}
