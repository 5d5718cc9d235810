/// <summary>
/// The emvswipe engine's check-card result (DeviceCallbackRelay2 passes it to ReportCardResult);
/// the members follow the public CheckCardResult in its order.
/// </summary>
internal enum ReaderData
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
