/*
 * Card read modes starting with SWIPE_OR_INSERT at 0; almelor's enum numbers SWIPE as 0 instead.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum CheckCardMode
    {
        SWIPE_OR_INSERT,
        SWIPE,
        INSERT,
        TAP,
        SWIPE_OR_TAP,
        INSERT_OR_TAP,
        SWIPE_OR_INSERT_OR_TAP,
        MANUAL_PAN_ENTRY,
        QR_CODE
    }
}
