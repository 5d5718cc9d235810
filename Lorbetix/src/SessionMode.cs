/// <summary>
/// The security mode of a reader session. The members are those its callers use.
/// </summary>
internal enum SessionMode
{
    Secure,
    BU_PED,
    EMV_SRED
}
