using System;
using System.Windows.Forms;
using LORBETIX_USB_HID;

/// <summary>
/// UsbHidSession's device-change hook: StartListening, SetCallback (who hears of a change) and
/// StopListening. The usb_hid library's plug events (DeviceListChanged) stand in for the
/// Windows device-change messages; each reaches the callback as a WM_DEVICECHANGE message.
/// </summary>
internal static class NativeBridge
{
    internal delegate void MessageCallback(Message message);

    private const int DeviceChange = 0x0219;

    private static MessageCallback callback;

    internal static void StartListening()
    {
        usb_hid.DeviceListChanged -= OnDeviceListChanged;
        usb_hid.DeviceListChanged += OnDeviceListChanged;
    }

    internal static void SetCallback(MessageCallback handler)
    {
        callback = handler;
    }

    internal static void StopListening()
    {
        usb_hid.DeviceListChanged -= OnDeviceListChanged;
        callback = null;
    }

    private static void OnDeviceListChanged(object sender, EventArgs e)
    {
        MessageCallback handler = callback;
        if (handler != null)
        {
            handler(Message.Create(IntPtr.Zero, DeviceChange, IntPtr.Zero, IntPtr.Zero));
        }
    }
}
