/*
 * Error kinds passed to onError with a message string; values are implicit, running from UNKNOWN
 * at 0 to NOT_COMPATIBLE_ERROR at 28.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum Error
    {
        UNKNOWN,
        CMD_NOT_AVAILABLE,
        DEVICE_BUSY,
        INPUT_OUT_OF_RANGE,
        INPUT_INVALID_FORMAT,
        INPUT_INVALID,
        CASHBACK_NOT_SUPPORTED,
        COMM_ERROR,

        /// <summary>
        /// FAIL_TO_START_BT is 8, because the blank lines around it do not affect numbering.
        /// </summary>
        FAIL_TO_START_BT,

        FAIL_TO_START_AUDIO,

        INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE,
        COMM_LINK_UNINITIALIZED,
        FAIL_TO_START_USB,
        CHANNEL_BUFFER_FULL,
        OTA_LISTENER_NOT_SET,
        INITIALIZATION_NOT_YET_FINISHED,
        /// <summary>
        /// This value is 16 here, while SessionError's FIRMWARE_NOT_SUPPORTED is 0, so the two
        /// enums do not share numbers.
        /// </summary>
        FIRMWARE_NOT_SUPPORTED,
        WAITING_FOR_DEVICE,
        ILLEGAL_STATE,
        NO_AUDIO_DEVICE_DETECTED,
        AUDIO_IS_STARTING,
        AUDIO_IS_STOPPING,
        BLUETOOTH_IS_CONNECTING,
        BLUETOOTH_IS_DISCONNECTING,
        HARDWARE_NOT_SUPPORTED,
        TAMPER,
        PCI_ERROR,
        CONTACTLESS_ERROR,
        /// <summary>
        /// C# accepts the trailing comma, and it adds no value.
        /// </summary>
        NOT_COMPATIBLE_ERROR,
    }
}
