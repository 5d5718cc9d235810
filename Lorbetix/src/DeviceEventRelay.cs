using Lorbetix.BBDevice.ClassicDesktop;
using System.Collections.Generic;

/// <summary>
/// Relays the wisepad engine's silent results to the public controller without changing them,
/// as ControllerAdapter does for the reader layer.
/// </summary>
internal sealed class DeviceEventRelay : IDeviceEvents
{
    internal BBDeviceController Controller;

    internal DeviceEventRelay(BBDeviceController controller)
    {
        this.Controller = controller;
    }

    void IDeviceEvents.OnRawCommandResult(bool success, string text)
    {
        Controller.InvokeInternalFunction1Async(success, text);
    }

    void IDeviceEvents.OnSilentDeviceInfo(Dictionary<string, string> data)
    {
        Controller.NotifyInternalFunction2Async(data);
    }
}
