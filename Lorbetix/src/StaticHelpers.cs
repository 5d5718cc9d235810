/// <summary>
/// Has no members, and its private constructor blocks creating instances from outside the class.
/// </summary>
internal sealed class StaticHelpers
{
    private StaticHelpers() { }
}
