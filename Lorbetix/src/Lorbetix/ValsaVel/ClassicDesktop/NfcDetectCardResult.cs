/*
 * NFC detection states for onReturnNfcDetectCardResult, starting with WAITING_FOR_CARD at 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum NfcDetectCardResult
    {
        WAITING_FOR_CARD,
        CARD_DETECTED,
        WAITING_CARD_REMOVAL,
        CARD_REMOVED,
        TIMEOUT,
        CARD_NOT_SUPPORTED,
        MULTIPLE_CARD_DETECTED
    }
}
