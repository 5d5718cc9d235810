/// <summary>
/// A session state. The members are those its callers use; Idle comes first, so a new session and
/// UsbHidSession's reset (new ResultCode2()) read as idle.
/// </summary>
internal enum ResultCode2
{
    Idle,
    Connected,
    Session
}
