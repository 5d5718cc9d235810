/*
 * Prompt tones with explicit values; SUCCESS_TONE is 0 and ALERT_TONE is 1.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum DisplayPromptTone
    {
        SUCCESS_TONE = 0,
        ALERT_TONE = 1
    }
}
