/// <summary>
/// Error texts of the reader transport: hidden strings whose own keys are not in the tree. Each value comes through
/// StringTable, with keys from 5001 on.
/// </summary>
internal static class ErrorMessages
{
    internal static readonly string DeviceResetMessage = StringTable.GetString(5001);
    internal static readonly string RecoveryAttemptMessage = StringTable.GetString(5002);
    internal static readonly string edu = StringTable.GetString(5003);
    internal static readonly string edx = StringTable.GetString(5004);
    internal static readonly string edz = StringTable.GetString(5005);
    internal static readonly string eea = StringTable.GetString(5006);
}
