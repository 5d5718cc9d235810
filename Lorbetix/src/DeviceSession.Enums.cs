/// <summary>
/// The two states the facade reads from the session: how the last device-info reply is to be
/// treated, and which link the session was opened on.
/// </summary>
internal sealed partial class DeviceSession
{
    internal enum ResultType
    {
        None,
        NONE = None,
        IDLE,
        RECONNECT,
        Extended
    }

    internal enum OperationMode
    {
        None,
        Succeeded,
        Failed,
        USB,
        UsbHid
    }
}
