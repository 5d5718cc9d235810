/// <summary>
/// Parts of the device-busy error text: hidden strings whose own keys are not in the tree. Each value comes through
/// StringTable, with keys from 6001 on.
/// </summary>
internal static class Constants
{
    internal static readonly string BUSY_POSTFIX = StringTable.GetString(6001);
    internal static readonly string BUSY_PREFIX = StringTable.GetString(6002);
}
