/// <summary>
/// The wisepad engine's session error, reported with a message (ControllerForwarder only logs it);
/// the members follow the public SessionError in its order.
/// </summary>
internal enum ErrorInfo
{
    FIRMWARE_NOT_SUPPORTED,
    INVALID_SESSION,
    INVALID_VENDOR_TOKEN,
    SESSION_NOT_INITIALIZED,
    OK
}
