/// <summary>
/// A tag request result. The members are those its callers use.
/// </summary>
internal enum TransactionRequest
{
    NO_TAGS,
    TAG_NOT_SUPPORTED,
    SUCCESS,
    TAG_NOT_FOUND
}
