using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Decodes BER-TLV data as used by EMV into TlvNode trees, keeping tag, length and value as
/// uppercase hex strings without separators.
/// </summary>
sealed class TlvParser
{
    private const int BIT5 = 0x20;
    private const int BIT8 = 0x80;
    private const int BITRANGE_4_1 = 0x1F;
    private const int BITRANGE_7_1 = 0x7F;
    private const int BITRANGE_8_1 = 0xFF;

    public TlvParser()
    {
    }

    /// <summary>
    /// Builds a lookup of selected top-level tags. Every tag is stored under both its upper and
    /// lower case spelling, and recognised tags are also stored under a second key. Invalid hex
    /// gives an empty dictionary.
    /// </summary>
    internal static Dictionary<string, string> DecodeToDictionary(string emvTLVString)
    {
        TlvNode baseStructure;
        string interestedInKey;
        var interestingTags = new Dictionary<string, string>();
        List<TlvNode> root = TryDecodeTlv(emvTLVString);
        if (root == null)
            return interestingTags;
        for (int i = 0; i < root.Count; i++)
        {
            baseStructure = root[i];
            interestedInKey = string.Empty;
            // Both case spellings are added so callers can look up a tag either way. The value is
            // always uppercased.
            StringUtil.Put(interestingTags, baseStructure.Tag.ToUpper(), baseStructure.ValueHex.ToUpper());
            StringUtil.Put(interestingTags, baseStructure.Tag.ToLower(), baseStructure.ValueHex.ToUpper());
            if (baseStructure.Tag.Equals(StringTable.fns(-1170958871), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170951754);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170958880), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170958853);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961920), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170961893);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961876), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170961881);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961844), StringComparison.OrdinalIgnoreCase))
            {
                // This tag is only mapped when one of the two related tags appears somewhere in
                // the tree, searched recursively. Otherwise it is skipped with no second key.
                if (FindTagNodeRecursive(root, StringTable.fns(-1170961849)) != null)
                    interestedInKey = StringTable.fns(-1170961826);
                else if (FindTagNodeRecursive(root, StringTable.fns(-1170961809)) != null)
                    interestedInKey = StringTable.fns(-1170961818);
                else
                    continue;
            }
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170950532), StringComparison.OrdinalIgnoreCase) ||
                baseStructure.Tag.Equals(StringTable.fns(-1170961784), StringComparison.OrdinalIgnoreCase))
            {
                interestedInKey = StringTable.fns(-1170977848);
                // Trailing characters matching the table string are stripped one at a time until
                // none remain, and the trimmed value is stored back into the node.
                while (baseStructure.ValueHex.ToUpper().EndsWith(StringTable.fns(-1170961787)))
                    baseStructure.ValueHex = StringUtil.Slice(baseStructure.ValueHex, 0, baseStructure.ValueHex.Length - 1);
            }
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961849), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170961763);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961809), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170961757);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961718), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170961723);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961705), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170961682);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961680), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170952044);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961653), StringComparison.OrdinalIgnoreCase))
            {
                interestedInKey = StringTable.fns(-1170961662);
                // Besides the mapped key, this value is also stored under an extra key, unchanged
                // in case.
                StringUtil.Put(interestingTags, StringTable.fns(-1170988262), baseStructure.ValueHex);
            }
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961632), StringComparison.OrdinalIgnoreCase) ||
                baseStructure.Tag.Equals(StringTable.fns(-1170961605), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170978714);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961612), StringComparison.OrdinalIgnoreCase))
            {
                interestedInKey = StringTable.fns(-1170978808);
                // Only the first characters of the value, as cut by StringUtil.Slice with 0 and 3,
                // are kept under this key.
                baseStructure.ValueHex = StringUtil.Slice(baseStructure.ValueHex, 0, 3);
            }
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961585), StringComparison.OrdinalIgnoreCase) ||
                baseStructure.Tag.Equals(StringTable.fns(-1170961594), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170978657);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961581), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170966366);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961558), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170978677);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961543), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170961548);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961510), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170987292);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961495), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170988194);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961500), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170966399);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961485), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170966305);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170961458), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170961445);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170952375), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170961415);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962418), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962405);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962375), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170978808);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962382), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962353);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962321), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170977819);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962312), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962315);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170950555), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962287);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962261), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962268);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962228), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962233);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962223), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962200);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962191), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962166);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962147), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962136);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962115), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962104);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962083), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170978647);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962090), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170978636);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962077), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170978605);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962052), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962057);
            else if (baseStructure.Tag.Equals(StringTable.fns(-1170962032), StringComparison.OrdinalIgnoreCase))
                interestedInKey = StringTable.fns(-1170962005);
            else
                continue;
            // Reached only for recognised tags, because every unmatched branch continues the loop
            // first.
            StringUtil.Put(interestingTags, interestedInKey, baseStructure.ValueHex);
        }
        return interestingTags;
    }

    /// <summary>
    /// Maps every top-level tag to its value, both uppercased. Nested children are not flattened,
    /// and invalid input gives an empty map.
    /// </summary>
    internal static Dictionary<string, string> DecodeToTagMap(string emvTLVString)
    {
        Dictionary<string, string> output = new Dictionary<string, string>();
        List<TlvNode> root = TryDecodeTlv(emvTLVString);
        if (root == null)
            return output;
        for (int i = 0; i < root.Count; i++)
        {
            TlvNode structure = root[i];
            StringUtil.Put(output, structure.Tag.ToUpper(), structure.ValueHex.ToUpper());
        }
        return output;
    }

    /// <summary>
    /// Returns null if the hex conversion throws, so callers must check for null.
    /// </summary>
    internal static List<TlvNode> TryDecodeTlv(string emvTLVString)
    {
        try
        {
            return DecodeNodes(TlvCodec2.HexStringToBytes(emvTLVString));
        }
        catch
        {
            return null;
        }
    }

    internal static List<TlvNode> ParseTlv(byte[] emvTLV)
    {
        try
        {
            return DecodeNodes(emvTLV);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Parses consecutive TLV items until the input ends. Malformed data ends the parse early and
    /// returns the items read so far rather than throwing.
    /// </summary>
    private static List<TlvNode> DecodeNodes(byte[] emvTLV)
    {
        int pos = 0;
        int contentLength = 0;
        byte[] tag;
        byte[] length;
        byte[] content;
        TlvNode structure;
        bool constructed;
        int suffixPos;
        List<TlvNode> structures = new List<TlvNode>();
        try
        {
            while (pos < emvTLV.Length)
            {
                // Bit 6 of the first tag byte (0x20) marks a constructed item whose value is
                // itself TLV and is parsed recursively.
                if ((emvTLV[pos] & BIT5) == BIT5)
                    constructed = true;
                else
                    constructed = false;
                // When the low five bits are all set, the tag continues. Following bytes with bit
                // 8 set are continuation bytes, and the first byte without it ends the tag. For
                // example, 9F 02 gives a two-byte tag. A run that goes past the end throws, and
                // the outer catch handles it.
                if ((emvTLV[pos] & BITRANGE_4_1) == BITRANGE_4_1)
                {
                    suffixPos = pos + 1;
                    for (; (emvTLV[suffixPos] & BIT8) == BIT8; suffixPos++)
                    {
                    }
                    tag = new byte[suffixPos - pos + 1];
                    Array.Copy(emvTLV, pos, tag, 0, tag.Length);
                    pos += tag.Length;
                }
                else
                {
                    tag = new byte[1];
                    tag[0] = emvTLV[pos];
                    pos++;
                    // A zero tag byte is treated as padding or the end of data and stops parsing.
                    if (tag[0] == 0)
                        break;  // Bad input
                }
                if (pos >= emvTLV.Length)
                    return structures;  // Bad input
                // Long form: the low seven bits give the number of length bytes that follow. For
                // example, 82 01 00 is three bytes in total and means 256.
                if ((emvTLV[pos] & BIT8) == BIT8)
                {
                    contentLength = (emvTLV[pos] & BITRANGE_7_1) + 1;
                    length = new byte[contentLength];
                    Array.Copy(emvTLV, pos, length, 0, length.Length);
                    pos += length.Length;
                }
                else
                {
                    length = new byte[1];
                    length[0] = emvTLV[pos];
                    pos++;
                }
                contentLength = decodeLength(length);
                // Lengths above 0xFFFFFF are rejected, which also guards against overflow from
                // oversized length-of-length values.
                if (contentLength > 0xffffff)
                {
                    return structures;  // Bad length, return what we have so far.
                }
                // A value that claims more bytes than remain is truncated to the available data
                // instead of failing.
                contentLength = Math.Min(contentLength, emvTLV.Length - pos);
                content = new byte[contentLength];
                Array.Copy(emvTLV, pos, content, 0, content.Length);
                pos += content.Length;
                structure = new TlvNode();
                structure.Tag = BitConverter.ToString(tag).Replace(StringTable.fns(-1170978182), string.Empty);
                structure.Length = BitConverter.ToString(length).Replace(StringTable.fns(-1170978182), string.Empty);
                structure.ValueHex = BitConverter.ToString(content).Replace(StringTable.fns(-1170978182), string.Empty);
                structure.IsConstructed = constructed;
                if (constructed)
                    structure.Children = DecodeNodes(content);
                structures.Add(structure);
            }
            // Sorting is required for the BinarySearch in FindTagNode.
            structures.Sort();
        }
        catch (Exception)
        {
        }
        return structures;
    }

    /// <summary>
    /// Turns the raw length bytes into a count, big-endian in the long form.
    /// </summary>
    private static int decodeLength(byte[] length)
    {
        if ((length[0] & BIT8) == BIT8)
        {    // It's long length
            int lengthLength = length[0] & BITRANGE_7_1;
            int result = 0;
            for (int i = 1; i < lengthLength + 1; i++)
            {
                result <<= 8;
                result |= (length[i] & BITRANGE_8_1);
            }
            return result;
        }
        return length[0] & BITRANGE_8_1;
    }

    /// <summary>
    /// Searches only the given sorted list, not its children. On a miss it returns a fresh node
    /// carrying the tag, after MarkNotFound() runs on it, and never returns null.
    /// </summary>
    internal static TlvNode FindTagNode(List<TlvNode> structures, string tag)
    {
        TlvNode structure = new TlvNode();
        structure.Tag = tag;
        int pos = structures.BinarySearch(structure);
        if (pos >= 0)
            structure = structures[pos];
        else
            structure.MarkNotFound();
        return structure;
    }

    /// <summary>
    /// Depth-first search with case-insensitive tag matching. Returns null when nothing is found.
    /// </summary>
    internal static TlvNode FindTagNodeRecursive(List<TlvNode> structures, string tag)
    {
        for (int i = 0; i < structures.Count; i++)
        {
            TlvNode structure = structures[i];
            if (structure.Tag.ToUpper() == tag.ToUpper())
                return structure;
            if (structure.IsConstructed)
            {
                TlvNode foundStruct = FindTagNodeRecursive(structure.Children, tag);
                if (foundStruct != null)
                    return foundStruct;
            }
        }
        return null;
    }
}
