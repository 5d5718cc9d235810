/// <summary>
/// The facade's link phase. The upper-case names are the same members under the spelling other files use. The members are those its callers use.
/// </summary>
internal enum LinkState
{
    None,
    Audio,
    AUDIO_PENDING,
    Bluetooth,
    BLUETOOTH_SMART,
    Ble,
    Serial,
    Usb,
    UsbHid,
    UsbOtg,
    UNIMAG,
    MagOnly,
    Uninitialized,
    NO_INTERFACE,
    UNKNOWN,
    NONE = None,
    AUDIO = Audio,
    BLUETOOTH = Bluetooth,
    USB = Usb
}
