/*
 * Internal prompt icons, with explicit values 0 to 2 as in the public enum.
 */
namespace almelor
{
    internal enum DisplayPromptIcon
    {
        CHECK_MARK = 0,
        CROSS_MARK = 1,
        EXCLAMATION_MARK = 2
    }
}
