/*
 * Internal prompt modes, with explicit values 0 to 2 as in the public enum.
 */
namespace almelor
{
    internal enum DisplayPromptOption
    {
        DISPLAY_ONLY = 0,
        DISPLAY_WITH_CONFIRM_BUTTONS = 1,
        DISPLAY_ONLY_WITHOUT_TIMEOUT = 2
    }
}
