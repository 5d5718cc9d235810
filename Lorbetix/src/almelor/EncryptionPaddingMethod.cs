/*
 * Internal padding choices, with ZERO_PADDING at 0 and PKCS7 at 1.
 */
namespace almelor
{
    internal enum EncryptionPaddingMethod
    {
        ZERO_PADDING,
        PKCS7
    }
}
