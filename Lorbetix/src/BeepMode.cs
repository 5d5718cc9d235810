/// <summary>
/// A beep mode. The members are those its callers use.
/// </summary>
internal enum BeepMode
{
    Off
}
