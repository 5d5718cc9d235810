/*
 * Padding choices; ZERO_PADDING is 0 and PKCS7 is 1, as in almelor.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum EncryptionPaddingMethod
    {
        ZERO_PADDING, PKCS7
    }
}
