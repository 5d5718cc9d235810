/// <summary>
/// The channel byte of a reader frame. The codes are hidden like the strings and not in the tree:
/// each comes through StringTable as the last byte of its hex placeholder, keys from 13001 on,
/// which keeps them apart. Primary is the outgoing channel, also named Default and PHONE_TO_RDR.
/// </summary>
internal static class Channel
{
    internal static readonly byte Primary = Code(13001);
    internal static readonly byte Default = Primary;
    internal static readonly byte PHONE_TO_RDR = Primary;
    internal static readonly byte fcw = Code(13002);
    internal static readonly byte Data = Code(13003);
    internal static readonly byte Resend = Code(13004);
    internal static readonly byte Busy = Code(13005);
    internal static readonly byte Error = Code(13006);
    internal static readonly byte Ignored = Code(13007);
    internal static readonly byte Timeout = Code(13008);
    internal static readonly byte Unsupported = Code(13009);

    internal static byte Code(int key)
    {
        byte[] bytes = MessageCodec.HexToBytes(StringTable.GetString(key));
        return bytes[bytes.Length - 1];
    }
}
