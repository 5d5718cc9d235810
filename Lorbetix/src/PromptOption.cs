/// <summary>
/// The emvswipe engine's encryption method in DeviceController.LoadHexData, under the key that
/// TlvCodec2.EncodeEncryptionParams reads as the method; the members follow the public
/// EncryptionMethod in its order.
/// </summary>
internal enum PromptOption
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
