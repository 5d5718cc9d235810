/// <summary>
/// An operation kind. The members are those its callers use.
/// </summary>
internal enum OperationKind
{
    Default
}
