/// <summary>
/// Command tokens and response tags of the facade: hidden strings whose own keys are not in the tree. Each value comes through
/// StringTable, with keys from 7001 on.
/// </summary>
internal static class CommandTokens
{
    internal static readonly string EnableAid = StringTable.GetString(7001);
    internal static readonly string EnablePin = StringTable.GetString(7002);
    internal static readonly string ResponseTag = StringTable.GetString(7003);
    internal static readonly string SetBusy = StringTable.GetString(7004);
    internal static readonly string SetCardReader = StringTable.GetString(7005);
    internal static readonly string StartEmv = StringTable.GetString(7006);
    internal static readonly string TransactionEmv = StringTable.GetString(7007);
    internal static readonly string alf = StringTable.GetString(7008);
    internal static readonly string alh = StringTable.GetString(7009);
    internal static readonly string alj = StringTable.GetString(7010);
    internal static readonly string all = StringTable.GetString(7011);
}
