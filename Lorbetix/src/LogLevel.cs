/// <summary>
/// The error and log kinds the reader layer reports through AudioHost.Log and the device callbacks.
/// The members are those its callers use, in their own spellings. UsbHidReader reports CommError when
/// a write or a reply check fails, NotConnected when the reader is not running, and 16 by number
/// when its session does not start.
/// </summary>
internal enum LogLevel
{
    InvalidInput, Error, CommError, NotConnected, NotStarted, DeviceBusy, DeviceError, Timeout, WrongConnectionState, CommandNotSupported, Critical,
    INVALID_FORMAT, NOT_CONNECTED, DEVICE_BUSY, DEBUG,
    ERROR_LOGIN, SERVER_KEY_REQUIRED, HMAC_INCORRECT, ERROR_MESSAGE_CREATION, APDU_NOT_READY, AUTHENTICATION_ENCRYPTION_NEEDED, AUTHENTICATION_ENCRYPTION_NEEDED_UNDECRYPTABLE_BLOCK_RECEIVED, TERMINAL_DATE_INVALID, TERMINAL_TIME_INVALID
}
