/*
 * Prompt outcomes for onReturnDisplayPromptResult, with explicit values 0 to 4.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum DisplayPromptResult
    {
        CANCELLED_BY_COMMAND = 0,
        DISPLAY_END = 1,
        CONFIRM_BUTTON_PRESSED = 2,
        CANCEL_BUTTON_PRESSED = 3,
        BUTTON_CONFIRMATION_TIMEOUT = 4,
    }
}
