/*
 * Outcomes of account selection, passed to onReturnAccountSelectionResult; SUCCESS is 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum AccountSelectionResult
    {
        SUCCESS, CANCEL, TIMEOUT, INVALID_SELECTION
    }
}
