/// <summary>
/// The display commands of the facade under the names its callers use. They are members of
/// DeviceState.DeviceCommand, the facade's one command set.
/// </summary>
internal static class DeviceCommand
{
    internal const DeviceState.DeviceCommand UpdateDisplaySettings = DeviceState.DeviceCommand.UpdateDisplaySettings;
    internal const DeviceState.DeviceCommand UpdateDisplayString = DeviceState.DeviceCommand.UpdateDisplayString;
}
