/// <summary>
/// The wisepad engine's phone-number entry result, reported with the number; the members follow the
/// public PhoneEntryResult in its order.
/// </summary>
internal enum PinRecord
{
    ENTERED,
    TIMEOUT,
    CANCEL,
    WRONG_LENGTH,
    BYPASS
}
