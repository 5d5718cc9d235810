/// <summary>
/// The engine's NFC card-detection status, reported with a data map; the members follow the public
/// NfcDetectCardResult in its order.
/// </summary>
internal enum StatusCode
{
    WAITING_FOR_CARD,
    CARD_DETECTED,
    WAITING_CARD_REMOVAL,
    CARD_REMOVED,
    TIMEOUT,
    CARD_NOT_SUPPORTED,
    MULTIPLE_CARD_DETECTED
}
