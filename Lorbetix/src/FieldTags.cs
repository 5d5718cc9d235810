/// <summary>
/// TLV tags of the emvswipe requests: hidden strings whose own keys are not in the tree. Each value comes through
/// StringTable, with keys from 9001 on.
/// </summary>
internal static class FieldTags
{
    internal static readonly string aqh = StringTable.GetString(9001);
    internal static readonly string asg = StringTable.GetString(9002);
    internal static readonly string aup = StringTable.GetString(9003);
    internal static readonly string auq = StringTable.GetString(9004);
    internal static readonly string aus = StringTable.GetString(9005);
    internal static readonly string aut = StringTable.GetString(9006);
    internal static readonly string auu = StringTable.GetString(9007);
    internal static readonly string auv = StringTable.GetString(9008);
    internal static readonly string avd = StringTable.GetString(9009);
    internal static readonly string avi = StringTable.GetString(9010);
    internal static readonly string avj = StringTable.GetString(9011);
    internal static readonly string avl = StringTable.GetString(9012);
    internal static readonly string avm = StringTable.GetString(9013);
    internal static readonly string avn = StringTable.GetString(9014);
}
