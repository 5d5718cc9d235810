/*
 * Cipher and MAC methods; the order matches almelor's enum, with TDES_ECB at 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum EncryptionMethod
    {
        TDES_ECB, TDES_CBC, AES_ECB, AES_CBC, AES_CMAC, MAC_ANSI_X9_9, MAC_ANSI_X9_19, MAC_METHOD_1, MAC_METHOD_2
    }
}
