/// <summary>
/// The engine's PIN entry result, reported with a data map; the members follow the public
/// PinEntryResult in its order, and INPUT_INVALID, which CallbackAdapter reports as an error instead.
/// </summary>
internal enum ErrorKind
{
    ENTERED,
    BYPASS,
    CANCEL,
    TIMEOUT,
    WRONG_PIN_LENGTH,
    INCORRECT_PIN,
    INPUT_INVALID
}
