/*
 * Prompt display modes with explicit values 0 to 2, matching almelor's enum.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum DisplayPromptOption
    {
        DISPLAY_ONLY = 0,
        DISPLAY_WITH_CONFIRM_BUTTONS = 1,
        DISPLAY_ONLY_WITHOUT_TIMEOUT = 2
    }
}
