/// <summary>
/// A tone setting the engine reports; CallbackAdapter drops it, and the code names no member and maps
/// it to no public enum, so it has none.
/// </summary>
internal enum ToneSetting
{
}
