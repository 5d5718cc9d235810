/// <summary>
/// A display mode. The members are those its callers use.
/// </summary>
internal enum ModeKind
{
    EXTENDED
}
