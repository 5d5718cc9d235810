/// <summary>
/// The facade's link status. CONNECTED is Connected under the other spelling. The members are those its callers use.
/// </summary>
internal enum ConnectionState2
{
    None,
    Connecting,
    Connected,
    Disconnecting,
    IDLE,
    STANDBY,
    INVALID_BT,
    CONNECTED = Connected
}
