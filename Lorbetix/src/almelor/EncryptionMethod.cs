/*
 * Internal cipher and MAC methods, numbered 0 to 8 in the public enum's order.
 */
namespace almelor
{
    internal enum EncryptionMethod
    {
        TDES_ECB,
        TDES_CBC,
        AES_ECB,
        AES_CBC,
        AES_CMAC,
        MAC_ANSI_X9_9,
        MAC_ANSI_X9_19,
        MAC_METHOD_1, 
        MAC_METHOD_2
    }
}
