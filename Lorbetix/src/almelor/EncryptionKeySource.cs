/*
 * Internal key source codes, explicit 0 to 5, matching the public enum by both name and value.
 */
namespace almelor
{
    internal enum EncryptionKeySource
    {
        BY_DEVICE_16_BYTES_RANDOM_NUMBER = 0,
        BY_DEVICE_8_BYTES_RANDOM_NUMBER = 1,
        BOTH = 2,
        BY_SERVER_16_BYTES_WORKING_KEY = 3,
        BY_SERVER_8_BYTES_WORKING_KEY = 4,
        STORED_IN_DEVICE_16_BYTES_KEY = 5
    }
}
