/// <summary>
/// A security level. The members are those its callers use.
/// </summary>
internal enum SecurityLevel
{
    LOW,
    MEDIUM,
    HIGH
}
