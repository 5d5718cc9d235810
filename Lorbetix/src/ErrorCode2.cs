/// <summary>
/// An error of the audio-jack and USB sessions. The members are those its callers use.
/// </summary>
internal enum ErrorCode2
{
    AlreadyConnected,
    CommandFailed,
    DeviceBusy,
    DeviceUnavailable,
    InputConflict,
    InputInvalid,
    InputInvalidFormat,
    InputOutOfRange,
    NotConnected,
    OpenFailed,
    SessionActive,
    Timeout,
    efx
}
