/// <summary>
/// Whether the reader accepted a request. The members are those its callers use.
/// </summary>
internal enum ReaderState
{
    ACCEPTED,
    REJECTED
}
