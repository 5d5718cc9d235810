/// <summary>
/// Holds an empty constructor and two Reset overloads that do nothing.
/// </summary>
internal sealed class CommandHelper
{
    public CommandHelper()
    {
    }

    internal static void Reset(string text)
    {
    }

    internal static void Reset()
    {
    }
}
