/// <summary>
/// An authentication mode. The members are those its callers use.
/// </summary>
internal enum AuthMode
{
    Primary,
    Secondary
}
