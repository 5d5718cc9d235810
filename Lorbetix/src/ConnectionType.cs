/// <summary>
/// The kind of USB HID reader. The members are those its callers use.
/// </summary>
internal enum ConnectionType
{
    MAGTEK,
    KEYBOARD
}
