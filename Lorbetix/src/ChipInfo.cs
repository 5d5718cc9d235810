/// <summary>
/// The wisepad engine's PIN entry result; the members follow the public PinEntryResult in its
/// order.
/// </summary>
internal enum ChipInfo
{
    ENTERED,
    BYPASS,
    CANCEL,
    TIMEOUT,
    WRONG_PIN_LENGTH,
    INCORRECT_PIN
}
