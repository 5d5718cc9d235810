/// <summary>
/// An authorisation result. The members are those its callers use.
/// </summary>
internal enum AuthRecord
{
    CONFIRMED,
    INVALID_VENDOR_TOKEN
}
