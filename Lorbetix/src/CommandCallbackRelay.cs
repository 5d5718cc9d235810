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

    void ICommandCallbacks.OnRawCommandResult(bool success, string text)
    {
        controller.NotifyDeviceListener(success, text);
    }

    void ICommandCallbacks.OnRawCommandFields(Dictionary<string, string> data)
    {
        controller.NotifyDeviceListener(data);
    }
}
