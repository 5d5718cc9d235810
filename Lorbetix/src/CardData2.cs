/// <summary>
/// An error of the Bluetooth device controller. The members are those its callers use, and those of
/// DeviceSession2's ErrorCode2, which EventSinkRelay passes on by name.
/// </summary>
internal enum CardData2
{
    Unknown,
    AlreadyConnected,
    CommandNotAvailable,
    InputInvalid,
    InputOutOfRange,
    NotConnected,
    SessionAlreadyStarted,
    WrongConnectionMode,
    CommandFailed,
    DeviceBusy,
    DeviceUnavailable,
    InputConflict,
    InputInvalidFormat,
    OpenFailed,
    SessionActive,
    Timeout,
    efx
}
