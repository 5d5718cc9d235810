/// <summary>
/// The options a transport is made with; the engine gives none yet.
/// </summary>
internal sealed class CommandOptions
{
}
