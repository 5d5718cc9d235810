/*
 * Decodes BER-style TLV data, given as hex text or bytes, into a list of TlvNode objects whose
 * tag, length and value are hex strings, with constructed nodes holding parsed children.
 * ToNamedDictionary and ToDictionary parse through Parse and flatten the top-level nodes into
 * string dictionaries. ToNamedDictionary also copies selected tags under extra names looked up
 * from StringTable. SearchTag relies on the sort ParseTlv applies after a full parse, while
 * FindTag walks the tree depth-first, and EncodeLength writes the length form that DecodeLength
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cg = global::TlvNode;

namespace Lorbetix.BBDevice.ClassicDesktop
{
    /// <summary>
    /// Utill Class contains the static methods required in many places of controller.
    /// </summary>
    internal sealed class TlvCodec
    {
        /// <summary>
        /// Each top-level node is stored under its tag in upper and lower case, both with the
        /// upper-cased value. A node whose tag matches a branch below is also stored under a
        /// StringTable name with its value in received case, after any trimming. A failed parse
        /// gives an empty dictionary.
        /// </summary>
        internal static Dictionary<String, String> ToNamedDictionary(String a)
        {
            String s;
            Dictionary<String, String> data = new Dictionary<string, string>();
            List<cg> l = Parse(a);
            if (l == null)
                return data;
            for (int i = 0; i < l.Count; i++)
            {
                cg tlv = l[i];
                s = String.Empty;
                // These puts run before any branch edits tlv.NodeValue, so the tag keys keep the
                // untrimmed value.
                DictionaryHelper.Put(data, tlv.NodeTag.ToUpper(), tlv.NodeValue.ToUpper());
                DictionaryHelper.Put(data, tlv.NodeTag.ToLower(), tlv.NodeValue.ToUpper());
                // Tag comparisons ignore case, and the first matching branch decides the name.
                if (tlv.NodeTag.Equals(StringTable.fns(-1170958871), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170951754);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170958880), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170958853);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961920), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170961893);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961876), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170961881);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961844), StringComparison.OrdinalIgnoreCase))
                {
                    // The name for this tag depends on which of two other tags appears anywhere in
                    // the list, including inside constructed nodes through FindTag; the first
                    // check wins, and with neither present the node keeps only its tag keys.
                    if (FindTag(l, StringTable.fns(-1170961849)) != null)
                    {
                        s = StringTable.fns(-1170961826);
                    }
                    else if (FindTag(l, StringTable.fns(-1170961809)) != null)
                    {
                        s = StringTable.fns(-1170961818);
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170950532), StringComparison.OrdinalIgnoreCase) || tlv.NodeTag.Equals(StringTable.fns(-1170961784), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170977848);
                    // Removes one character at a time until the upper-cased value no longer ends
                    // with the StringTable suffix, so repeated trailing copies are all stripped
                    // before the named entry is stored.
                    while (tlv.NodeValue.ToUpper().EndsWith(StringTable.fns(-1170961787)))
                    {
                        tlv.NodeValue = DictionaryHelper.Substring(tlv.NodeValue, 0, tlv.NodeValue.Length - 1);
                    }
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961849), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170961763);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961809), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170961757);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961718), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170961723);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961705), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170961682);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961680), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170952044);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961653), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170961662);
                    // Besides its named entry, this tag's value is also put, in received case,
                    // under a second StringTable key.
                    DictionaryHelper.Put(data, StringTable.fns(-1170988262), tlv.NodeValue);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961632), StringComparison.OrdinalIgnoreCase) || tlv.NodeTag.Equals(StringTable.fns(-1170961605), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170978714);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961612), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170978808);
                    // Only the named entry is shortened, through DictionaryHelper.Substring(value,
                    // 0, 3); the tag keys already hold the full value.
                    tlv.NodeValue = DictionaryHelper.Substring(tlv.NodeValue, 0, 3);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961585), StringComparison.OrdinalIgnoreCase) || tlv.NodeTag.Equals(StringTable.fns(-1170961594), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170978657);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961581), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170966366);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961558), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170978677);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961543), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170961548);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961510), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170987292);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961495), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170988194);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961500), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170966399);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961485), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170966305);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170961458), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170961445);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170952375), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170961415);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962418), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962405);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962375), StringComparison.OrdinalIgnoreCase))
                {
                    // Uses the same name as the shortening branch above, so both tags write to one
                    // key, but this one stores the value in full.
                    s = StringTable.fns(-1170978808);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962382), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962353);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962321), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170977819);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962312), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962315);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170950555), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962287);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962261), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962268);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962228), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962233);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962223), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962200);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962191), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962166);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962147), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962136);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962115), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962104);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962083), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170978647);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962090), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170978636);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962077), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170978605);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962052), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962057);
                }
                else if (tlv.NodeTag.Equals(StringTable.fns(-1170962032), StringComparison.OrdinalIgnoreCase))
                {
                    s = StringTable.fns(-1170962005);
                }
                else
                {
                    // Unrecognised tags get only their two tag keys.
                    continue;
                }
                // s is set here on every path, since each branch either assigns it or continues.
                DictionaryHelper.Put(data, s, tlv.NodeValue);
            }
            return data;
        }

        /// <summary>
        /// Same as the tag-key part of ToNamedDictionary: top-level nodes only, upper-case tag to
        /// upper-case value, no named entries; a failed parse gives an empty dictionary.
        /// </summary>
        internal static Dictionary<String, String> ToDictionary(string a)
        {
            Dictionary<String, String> data = new Dictionary<string, string>();
            List<cg> l = Parse(a);
            if (l == null)
                return data;
            for (int i = 0; i < l.Count; i++)
            {
                cg tlv = l[i];
                DictionaryHelper.Put(data, tlv.NodeTag.ToUpper(), tlv.NodeValue.ToUpper());
            }
            return data;
        }

        /// <summary>
        /// Converts hex text with MessageCodec.HexToBytes and parses it; any exception becomes
        /// null, which both dictionary builders treat as no data.
        /// </summary>
        internal static List<cg> Parse(string a)
        {
            try
            {
                return ParseTlv(HexToBytes(a));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Byte overload with the same contract: null when an exception escapes.
        /// </summary>
        internal static List<cg> Parse(byte[] b)
        {

            try
            {
                return ParseTlv(b);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads tag, length and value triples until the bytes run out, a single zero tag byte
        /// appears or a length exceeds 0xFFFFFF; an exception returns the nodes read so far.
        /// Constructed values are parsed recursively into NodeChildren.
        /// </summary>
        static List<cg> ParseTlv(Byte[] res)
        {
            int index = 0;
            int length = 0;
            byte[] ntag;
            byte[] bT, bL;
            cg rtlvt;
            List<cg> tlvlist = new List<cg>();
            try
            {
                while (index < res.Length)
                {
                    bool isContructed;
                    // Bit 0x20 of the first tag byte marks a constructed node whose value holds
                    // nested TLVs.
                    if ((res[index] & 0x20) == 0x20)
                        isContructed = true;
                    else isContructed = false;
                    // Low five bits all set start a multi-byte tag: later bytes belong to it while
                    // their 0x80 bit is set, plus the first byte without it. Example: 9F 02 gives
                    // a two-byte tag, since 0x02 lacks 0x80.
                    if ((res[index] & 0x1f) == 0x1f)
                    {
                        length = index + 1;
                        while ((res[length] & 0x80) == 0x80)
                        {
                            length++;
                        }
                        bT = new byte[length - index + 1];
                        Array.Copy(res, index, bT, 0, bT.Length);
                        index += bT.Length;

                    }
                    else
                    {
                        bT = new byte[1];
                        bT[0] = res[index];
                        index++;
                        // A single zero tag byte stops parsing, so zero bytes after the last
                        // element are ignored.
                        if (bT[0] == 0)
                        {
                            break;
                        }
                    }
                    // A tag with no byte left for its length is dropped and the nodes read so far
                    // are returned.
                    if (index >= res.Length)
                        return tlvlist;
                    // Long form: the low seven bits count the following length bytes, and bL keeps
                    // the first byte too so DecodeLength can tell the forms apart. Example: 81 C8
                    // copies two bytes.
                    if ((res[index] & 0x80) == 0x80)
                    {
                        length = (res[index] & 0x7f) + 1;
                        bL = new byte[length];
                        Array.Copy(res, index, bL, 0, bL.Length);
                        index += bL.Length;
                    }
                    else
                    {
                        bL = new byte[1];
                        bL[0] = res[index];
                        index++;
                    }
                    length = DecodeLength(bL);
                    if (length > 0xffffff)
                        return tlvlist;
                    // A value longer than the remaining bytes is cut to what is left, so a
                    // truncated last element still yields a node.
                    length = Math.Min(length, res.Length - index);
                    ntag = new byte[length];
                    Array.Copy(res, index, ntag, 0, ntag.Length);
                    index += ntag.Length;
                    rtlvt = new cg();
                    // Tag, length and value are kept as hex text from BitConverter.ToString with a
                    // StringTable string removed; FindTag and the dictionary builders compare
                    // against this text.
                    rtlvt.NodeTag = BitConverter.ToString(bT).Replace(StringTable.fns(-1170978182), string.Empty);
                    rtlvt.NodeLength = BitConverter.ToString(bL).Replace(StringTable.fns(-1170978182), string.Empty);
                    rtlvt.NodeValue = BitConverter.ToString(ntag).Replace(StringTable.fns(-1170978182), string.Empty);
                    rtlvt.NodeConstructed = isContructed;
                    if (isContructed)
                        rtlvt.NodeChildren = ParseTlv(ntag);
                    tlvlist.Add(rtlvt);

                }
                // Sorts by TlvNode's own comparison, which SearchTag's BinarySearch depends on.
                tlvlist.Sort();
            }
            catch (Exception) { }
            return tlvlist;
        }

        /// <summary>
        /// Short form returns the byte itself; long form combines the number of following bytes
        /// given by the low seven bits, most significant first. Example: 82 01 00 gives n = 2 and r
        /// = 0x0100 = 256.
        /// </summary>
        static int DecodeLength(byte[] bl)
        {
            if ((bl[0] & 0x80) == 0x80)
            {
                int n = bl[0] & 0x7f;
                int r = 0;
                for (int i = 1; i < n + 1; i++)
                {
                    r = r << 8;
                    r |= (bl[i] & 0xff);
                }
                return r;
            }
            return bl[0] & 0xff;
        }

        static byte[] HexToBytes(string a)
        {
            return MessageCodec.HexToBytes(a);
        }

        /// <summary>
        /// Binary search needing the list sorted by TlvNode's ordering, as ParseTlv leaves it; only
        /// the given level is searched, and a miss returns a new empty node rather than null.
        /// </summary>
        internal static cg SearchTag(List<cg> tlvs, string a)
        {
            cg rtlvt = new cg();
            rtlvt.NodeTag = a;
            int i = tlvs.BinarySearch(rtlvt);
            if (i >= 0)
            {
                rtlvt = tlvs[i];
            }
            else
            {
                rtlvt = new cg();
            }
            return rtlvt;
        }

        /// <summary>
        /// Depth-first linear search comparing upper-cased tags, so case does not matter; each node
        /// is checked before its children, the first match in list order is returned, and no match
        /// gives null.
        /// </summary>
        internal static cg FindTag(List<cg> tlvs, string a)
        {
            for (int i = 0; i < tlvs.Count; i++)
            {
                cg rtlvt = tlvs[i];
                if (rtlvt.NodeTag.ToUpper() == a.ToUpper())
                {
                    return rtlvt;
                }
                else if (rtlvt.NodeConstructed)
                {
                    cg rrtlvt = FindTag(rtlvt.NodeChildren, a);
                    if (rrtlvt != null)
                    {
                        return rrtlvt;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the length as lower-case hex, prefixed with a StringTable string while the digit
        /// count is odd. Below 128 that is the short form; otherwise a long-form count byte is put
        /// in front. Example: 200 gives c8, one byte, so the result is 81c8.
        /// </summary>
        internal static string EncodeLength(int length)
        {
            string lengthStr = Convert.ToString(length, 16);
            while (lengthStr.Length % 2 != 0)
            {
                lengthStr = StringTable.fns(-1170984096) + lengthStr;
            }
            if (length < 128)
            {
                return lengthStr;
            }
            else
            {
                // Digits divided by two is the byte count, and adding 128 sets the long-form bit.
                // Example: 4660 gives 1234, two bytes, so 82 is prefixed, giving 821234.
                lengthStr = Convert.ToString(lengthStr.Length / 2 + 128, 16) + lengthStr;
                return lengthStr;
            }
        }


    }
}
