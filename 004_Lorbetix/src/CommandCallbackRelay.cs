using System.Collections.Generic;

/// <summary>
/// DeviceController's relay for the host engine's raw-command results: both reach its device
/// listener through NotifyDeviceListener.
/// </summary>
internal sealed class CommandCallbackRelay : ICommandCallbacks
{
    private readonly DeviceController controller;

    internal CommandCallbackRelay(DeviceController controller)
    {
        this.controller = controller;
    }

    void ICommandCallbacks.__n2193ac897680239bc534cec8(bool success, string text)
    {
        controller.NotifyDeviceListener(success, text);
    }

    void ICommandCallbacks.__n2193ac897680239bc534cec8(Dictionary<string, string> data)
    {
        controller.NotifyDeviceListener(data);
    }
}
