/// <summary>
/// The facade's link status. The members are those its callers use: CONNECTED is the link up (set
/// once the reader answers), Connected a state nothing sets, which stopUsb's check for a link still
/// open compares against.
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
    CONNECTED
}
