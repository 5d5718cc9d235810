/// <summary>
/// Error texts of the wisepad and emvswipe layers: hidden strings whose own keys are not in the tree. Each value comes through
/// StringTable, with keys from 4001 on.
/// </summary>
internal static class Messages
{
    internal static readonly string UnknownKeyMessage = StringTable.GetString(4001);
    internal static readonly string efp = StringTable.GetString(4002);
    internal static readonly string eft = StringTable.GetString(4003);
    internal static readonly string efw = StringTable.GetString(4004);
    internal static readonly string efy = StringTable.GetString(4005);
    internal static readonly string egx = StringTable.GetString(4006);
}
