/// <summary>
/// What the engine knows of the connected reader, from its device-info replies: its firmware
/// version and its model name, empty until a reply gives them.
/// </summary>
internal sealed class DeviceInfo
{
    internal string FirmwareVersion = string.Empty;
    internal string Model = string.Empty;

    internal string GetFirmwareVersion()
    {
        return FirmwareVersion;
    }

    internal string GetModel()
    {
        return Model;
    }
}
