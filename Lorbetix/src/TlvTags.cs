/// <summary>
/// TLV tags of the display settings: hidden strings whose own keys are not in the tree. Each value comes through
/// StringTable, with keys from 8001 on.
/// </summary>
internal static class TlvTags
{
    internal static readonly string BackBtnBacklightTag = StringTable.GetString(8001);
    internal static readonly string BodyTag = StringTable.GetString(8002);
    internal static readonly string ButtonInfoTag = StringTable.GetString(8003);
    internal static readonly string DisappearTag = StringTable.GetString(8004);
    internal static readonly string FooterLeftTag = StringTable.GetString(8005);
    internal static readonly string IntervalTag = StringTable.GetString(8006);
    internal static readonly string LinkTextTag = StringTable.GetString(8007);
    internal static readonly string LinkUrlTag = StringTable.GetString(8008);
    internal static readonly string TitleTag = StringTable.GetString(8009);
}
