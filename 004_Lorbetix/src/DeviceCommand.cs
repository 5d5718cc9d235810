/// <summary>
/// A display command of the facade. The members are those its callers use.
/// </summary>
internal enum DeviceCommand
{
    UpdateDisplaySettings,
    UpdateDisplayString
}
