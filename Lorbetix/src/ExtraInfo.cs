/// <summary>
/// Extra detail the engine reports with a command result; CallbackAdapter drops it, and the code
/// names no member and maps it to no public enum, so it has none.
/// </summary>
internal enum ExtraInfo
{
}
