/// <summary>
/// The display commands of the facade under the names its callers use. They are members of
/// DeviceState.DeviceCommand, the facade's one command set: the display settings go out as SEND_DATA,
/// the command whose chunks sendPromptResponseInternal moves on.
/// </summary>
internal static class DeviceCommand
{
    internal const DeviceState.DeviceCommand UpdateDisplaySettings = DeviceState.DeviceCommand.SEND_DATA;
    internal const DeviceState.DeviceCommand UpdateDisplayString = DeviceState.DeviceCommand.UpdateDisplayString;
}
