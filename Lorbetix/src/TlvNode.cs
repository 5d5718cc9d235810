using System;
using System.Collections.Generic;

/// <summary>
/// One TLV item as the three TLV parsers build it: tag, length and value as uppercase hex, the
/// constructed flag and the child items. TlvParser uses the fields, TlvDecoder (TlvEntry)
/// the Entry properties and TlvCodec (cg) the Node properties; the latter two are the same members. Items compare by tag, so
/// a sorted list can be searched with BinarySearch.
/// </summary>
internal sealed class TlvNode : IComparable<TlvNode>
{
    internal string Tag = string.Empty;
    internal string Length = string.Empty;
    internal string ValueHex = string.Empty;
    internal bool IsConstructed;
    internal List<TlvNode> Children = new List<TlvNode>();

    /// <summary>
    /// Marks the item as not found: it keeps its tag and loses length, value and children.
    /// </summary>
    /// <summary>
    /// The value hex, or null for a node that MarkNotFound() marked as not found.
    /// </summary>
    internal string Value
    {
        get { return Length.Length == 0 ? null : ValueHex; }
    }

    internal void MarkNotFound()
    {
        Length = string.Empty;
        ValueHex = string.Empty;
        IsConstructed = false;
        Children = new List<TlvNode>();
    }

    public int CompareTo(TlvNode other)
    {
        return StringComparer.OrdinalIgnoreCase.Compare(Tag, other.Tag);
    }

    internal string EntryTag { get { return Tag; } set { Tag = value; } }
    internal string EntryLength { get { return Length; } set { Length = value; } }
    internal string EntryValue { get { return ValueHex; } set { ValueHex = value; } }
    internal bool EntryConstructed { get { return IsConstructed; } set { IsConstructed = value; } }
    internal List<TlvNode> EntryChildren { get { return Children; } set { Children = value; } }
    internal string NodeTag { get { return Tag; } set { Tag = value; } }
    internal string NodeLength { get { return Length; } set { Length = value; } }
    internal string NodeValue { get { return ValueHex; } set { ValueHex = value; } }
    internal bool NodeConstructed { get { return IsConstructed; } set { IsConstructed = value; } }
    internal List<TlvNode> NodeChildren { get { return Children; } set { Children = value; } }
}
