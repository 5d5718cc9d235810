/// <summary>
/// A tag lookup result. The members are those its callers use.
/// </summary>
internal enum ResultCode
{
    InvalidTag,
    NoData,
    Success,
    TagNotFound
}
