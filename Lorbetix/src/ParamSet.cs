/// <summary>
/// The emvswipe engine's PIN entry result, reported with a data map (DeviceCallbackRelay2 passes it
/// to ReportPinEntry); the members follow the public PinEntryResult in its order.
/// </summary>
internal enum ParamSet
{
    ENTERED,
    BYPASS,
    CANCEL,
    TIMEOUT,
    WRONG_PIN_LENGTH,
    INCORRECT_PIN
}
