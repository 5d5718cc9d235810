/// <summary>
/// A session state. The members are those its callers use.
/// </summary>
internal enum ResultCode2
{
    Connected,
    Idle,
    Session
}
