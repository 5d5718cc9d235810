/// <summary>
/// The reader transport's connection state. CONNECTED is Connected under the other spelling. The members are those its callers use.
/// </summary>
internal enum ConnectionState
{
    Disconnected,
    Connected,
    PINPAD_CONNECTED,
    Serial,
    Usb,
    CONNECTED = Connected
}
