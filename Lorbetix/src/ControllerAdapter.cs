/*
 * Implements ICommandCallbacks by handing each raw-command callback straight to the
 * BBDeviceController given at construction, with no conversion of the arguments.
 */
using Lorbetix.BBDevice.ClassicDesktop;
using System.Collections.Generic;

internal sealed class ControllerAdapter : ICommandCallbacks
{
    /// <summary>
    /// Assigned by the constructor; both callbacks read it at call time.
    /// </summary>
    internal BBDeviceController Controller;

    internal ControllerAdapter(BBDeviceController controller)
    {
        this.Controller = controller;
    }

    void ICommandCallbacks.OnRawCommandResult(bool success, string text)
    {
        Controller.InvokeInternalFunction1Async(success, text);
    }

    void ICommandCallbacks.OnRawCommandFields(Dictionary<string, string> data)
    {
        Controller.NotifyInternalFunction2Async(data);
    }
}
