/*
 * PIN entry outcomes for onReturnPinEntryResult; ENTERED is 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum PinEntryResult
    {
        ENTERED,
        BYPASS,
        CANCEL,
        TIMEOUT,
        WRONG_PIN_LENGTH,
        INCORRECT_PIN
    }
}
