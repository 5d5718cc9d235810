/*
 * SWIPE is 0 here but 1 in the public CheckCardMode.
 */
namespace almelor
{
    internal enum CheckCardMode
    {
        SWIPE,
        INSERT,
        TAP,
        SWIPE_OR_INSERT,
        SWIPE_OR_TAP,
        INSERT_OR_TAP,
        SWIPE_OR_INSERT_OR_TAP,
        MANUAL_PAN_ENTRY,
        QR_CODE
    }
}
