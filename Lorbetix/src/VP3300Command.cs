/// <summary>
/// A command text the facade compares a TLV with: hidden strings whose own keys are not in the tree. Each value comes through
/// StringTable, with keys from 11001 on.
/// </summary>
internal static class VP3300Command
{
    internal static readonly string UPDATE_TERMINAL_SETTINGS_WITH_WIZARD = StringTable.GetString(11001);
}
