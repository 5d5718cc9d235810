/*
 * Prompt icons with explicit values 0 to 2, matching almelor's enum.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum DisplayPromptIcon
    {
        CHECK_MARK = 0,
        CROSS_MARK = 1,
        EXCLAMATION_MARK = 2,
    }
}
