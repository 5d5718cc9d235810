/// <summary>
/// The facade's link phase. The upper-case names are the same members under the spelling other files use. The members are those its callers use.
/// Uninitialized, NO_INTERFACE and UNKNOWN are the no-link phase None; UsbHid is the USB phase startUsb sets, BLUETOOTH_SMART is Ble, UNIMAG is MagOnly.
/// </summary>
internal enum LinkState
{
    None,
    Audio,
    AUDIO_PENDING,
    Bluetooth,
    Ble,
    Serial,
    Usb,
    UsbOtg,
    MagOnly,
    NONE = None,
    Uninitialized = None,
    NO_INTERFACE = None,
    UNKNOWN = None,
    AUDIO = Audio,
    BLUETOOTH = Bluetooth,
    BLUETOOTH_SMART = Ble,
    USB = Usb,
    UsbHid = Usb,
    UNIMAG = MagOnly
}
