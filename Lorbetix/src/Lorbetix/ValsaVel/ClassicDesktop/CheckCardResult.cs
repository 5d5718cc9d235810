/*
 * Card check outcomes, passed to onReturnCheckCardResult together with a dictionary of decoded
 * data.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum CheckCardResult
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
}
