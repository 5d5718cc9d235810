/// <summary>
/// Names and separators of the log and error texts: hidden strings whose own keys are not in the tree. Each value comes through
/// StringTable, with keys from 3001 on. SEPARATOR is Separator under the other spelling.
/// </summary>
internal static class CommandNames
{
    internal static readonly string BluetoothStatus = StringTable.GetString(3001);
    internal static readonly string ErrorPrefix = StringTable.GetString(3002);
    internal static readonly string LogPrefix = StringTable.GetString(3003);
    internal static readonly string MethodSeparator = StringTable.GetString(3004);
    internal static readonly string NotAvailableForAudioDevice = StringTable.GetString(3005);
    internal static readonly string NotAvailablePrefix = StringTable.GetString(3006);
    internal static readonly string SdkVersion = StringTable.GetString(3007);
    internal static readonly string Separator = StringTable.GetString(3008);
    internal static readonly string TAG_UNSUPPORTED_FUNCTION = StringTable.GetString(3009);
    internal static readonly string UnavailablePrefix = StringTable.GetString(3010);
    internal static readonly string UsbStatus = StringTable.GetString(3011);
    internal static readonly string UsbStopStatus = StringTable.GetString(3012);
    internal static readonly string eum = StringTable.GetString(3013);
    internal static readonly string SEPARATOR = Separator;
}
