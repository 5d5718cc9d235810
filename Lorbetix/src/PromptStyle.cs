/// <summary>
/// The emvswipe engine's encryption key source in DeviceController.LoadHexData, under the key that
/// TlvCodec2.EncodeEncryptionParams reads as the key source; the members follow the public
/// EncryptionKeySource in its order, with its numbers.
/// </summary>
internal enum PromptStyle
{
    BY_DEVICE_16_BYTES_RANDOM_NUMBER = 0,
    BY_DEVICE_8_BYTES_RANDOM_NUMBER = 1,
    BOTH = 2,
    BY_SERVER_16_BYTES_WORKING_KEY = 3,
    BY_SERVER_8_BYTES_WORKING_KEY = 4,
    STORED_IN_DEVICE_16_BYTES_KEY = 5
}
