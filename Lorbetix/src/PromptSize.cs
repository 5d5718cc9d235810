/// <summary>
/// The emvswipe engine's encryption padding in DeviceController.LoadHexData, under the key that
/// TlvCodec2.EncodeEncryptionParams reads as the padding; the members follow the public
/// EncryptionPaddingMethod in its order.
/// </summary>
internal enum PromptSize
{
    ZERO_PADDING,
    PKCS7
}
