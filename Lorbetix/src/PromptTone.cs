/// <summary>
/// The emvswipe engine's encryption key usage in DeviceController.LoadHexData, under the key that
/// CardReaderController encodes as an EncryptionKeyUsage; the members follow the public
/// EncryptionKeyUsage in its order.
/// </summary>
internal enum PromptTone
{
    TEK,
    TAK,
    TPK
}
