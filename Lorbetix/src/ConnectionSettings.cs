/// <summary>
/// The settings of the engine's current connection; GetDevice() gives the reader it reaches.
/// </summary>
internal sealed class ConnectionSettings
{
    internal readonly DeviceInfo Device = new DeviceInfo();

    internal DeviceInfo GetDevice()
    {
        return Device;
    }
}
