/// <summary>
/// An error the reader layer reports. The members are those its callers use.
/// </summary>
internal enum ErrorCode
{
    INVALID_TLV_FORMAT,
    TAG_NOT_ALLOWED_TO_ACCESS
}
