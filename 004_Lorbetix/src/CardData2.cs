/// <summary>
/// An error of the Bluetooth device controller. The members are those its callers use.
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
    WrongConnectionMode
}
