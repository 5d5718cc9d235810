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

    void IDeviceEvents.__n9c1bcabdb51dcb78547f21f0(bool success, string text)
    {
        Controller.InvokeInternalFunction1Async(success, text);
    }

    void IDeviceEvents.__n9c1bcabdb51dcb78547f21f0(Dictionary<string, string> data)
    {
        Controller.NotifyInternalFunction2Async(data);
    }
}
