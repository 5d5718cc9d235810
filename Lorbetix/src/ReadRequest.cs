/// <summary>
/// The emvswipe engine's check-card result, which DeviceSession2 reports with the card's fields;
/// EventSinkRelay hands it to DeviceController as a ReaderData. The members follow the public
/// CheckCardResult in its order.
/// </summary>
internal enum ReadRequest
{
    NO_CARD,
    INSERTED_CARD,
    NOT_ICC,
    BAD_SWIPE,
    MSR,
    MAG_HEAD_FAIL,
    USE_ICC_CARD,
    TAP_CARD_DETECTED,
    MANUAL_PAN_ENTRY,
    CARD_NOT_SUPPORTED
}
