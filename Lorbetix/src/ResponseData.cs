/// <summary>
/// The engine's session status, reported with a message; the members follow the public SessionError
/// in its order.
/// </summary>
internal enum ResponseData
{
    FIRMWARE_NOT_SUPPORTED,
    INVALID_SESSION,
    INVALID_VENDOR_TOKEN,
    SESSION_NOT_INITIALIZED,
    OK
}
