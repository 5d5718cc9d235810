using System;
using System.Collections.Generic;

/// <summary>
/// One TLV item as the three TLV parsers build it: tag, length and value as uppercase hex, the
/// constructed flag and the child items. TlvParser names the members afg-afl, TlvDecoder (TlvEntry)
/// fna-fne and TlvCodec (cg) apq-apu; the latter two are the same members. Items compare by tag, so
/// a sorted list can be searched with BinarySearch.
/// </summary>
internal sealed class TlvNode : IComparable<TlvNode>
{
    internal string afg = string.Empty;
    internal string afh = string.Empty;
    internal string afi = string.Empty;
    internal bool afj;
    internal List<TlvNode> afk = new List<TlvNode>();

    /// <summary>
    /// Marks the item as not found: it keeps its tag and loses length, value and children.
    /// </summary>
    /// <summary>
    /// The value hex, or null for a node that afl() marked as not found.
    /// </summary>
    internal string Value
    {
        get { return afh.Length == 0 ? null : afi; }
    }

    internal void afl()
    {
        afh = string.Empty;
        afi = string.Empty;
        afj = false;
        afk = new List<TlvNode>();
    }

    public int CompareTo(TlvNode other)
    {
        return StringComparer.OrdinalIgnoreCase.Compare(afg, other.afg);
    }

    internal string fna { get { return afg; } set { afg = value; } }
    internal string fnb { get { return afh; } set { afh = value; } }
    internal string fnc { get { return afi; } set { afi = value; } }
    internal bool fnd { get { return afj; } set { afj = value; } }
    internal List<TlvNode> fne { get { return afk; } set { afk = value; } }
    internal string apq { get { return afg; } set { afg = value; } }
    internal string apr { get { return afh; } set { afh = value; } }
    internal string aps { get { return afi; } set { afi = value; } }
    internal bool apt { get { return afj; } set { afj = value; } }
    internal List<TlvNode> apu { get { return afk; } set { afk = value; } }
}
