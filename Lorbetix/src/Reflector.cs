/*
 * Declares the contracts for device access: a session hands out a channel that reports
 * availability, exposes an untyped handle and can be released, and an observer gets a no-argument
 * state-change callback, along with the start modes, error codes and log categories.
 */
using Microsoft.Win32;

interface IDeviceSession
{
    IDeviceChannel GetChannel();
}
interface IDeviceChannel
{
    bool IsAvailable();
    object GetHandle();
    void Release();
}
interface IStateObserver
{
    void OnStateChanged();
}
enum StartMode
{
    START = 0,
    START_WITH_FORCE_ONLINE = 1
}
enum DeviceError
{
    /// <summary>
    /// Each code has an explicit value, so adding members does not renumber existing ones; UNKNOWN
    /// is 0, the default of an unset DeviceError.
    /// </summary>
    UNKNOWN = 0, CMD_NOT_AVAILABLE = 1, DEVICE_RESET = 2, DEVICE_BUSY = 3, INPUT_OUT_OF_RANGE = 4, INPUT_INVALID_FORMAT = 5, INPUT_ZERO_VALUES = 6, INPUT_INVALID = 7, CASHBACK_NOT_SUPPORTED = 8, COMM_ERROR = 9, FAIL_TO_START_AUDIO = 10, FAIL_TO_START_BTV2 = 11, FAIL_TO_START_USB = 12, INVALID_FUNCTION_IN_CURRENT_MODE = 13, COMM_LINK_UNINITIALIZED = 14, AUDIO_ALREADY_STARTED = 15, BTV2_ALREADY_STARTED = 16, USB_ALREADY_STARTED = 17, INITIALIZATION_NOT_YET_FINISHED = 18, INVALID_PROTOCOL = 19, AUDIO_IS_STARTING = 20, AUDIO_IS_STOPPING = 21, BLUETOOTH_IS_CONNECTING = 22, BLUETOOTH_IS_DISCONNECTING = 23
}
enum LogCategory
{
    /// <summary>
    /// These members get implicit values 0, 1 and 2 in declaration order, so reordering them
    /// changes their numbers.
    /// </summary>
    FUNCTION, CALLBACK, EXTRA_DEBUG_MESSAGE
}
