/// <summary>
/// A contactless mode. The members are those its callers use.
/// </summary>
internal enum RfMode
{
    Primary,
    Secondary
}
