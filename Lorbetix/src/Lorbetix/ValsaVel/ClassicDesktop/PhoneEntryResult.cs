/*
 * Phone entry outcomes for onReturnPhoneNumber; ENTERED is 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum PhoneEntryResult
    {
        ENTERED,
        TIMEOUT,
        CANCEL,
        WRONG_LENGTH,
        BYPASS
    }
}
