using System.Collections.Generic;

/// <summary>
/// Where the wisepad engine sends results that skip the event listener (the silent device-info
/// reply and the online-request results); the facade's DeviceEventRelay implements it.
/// </summary>
internal interface IDeviceEvents
{
    void OnRawCommandResult(bool success, string text);

    void OnSilentDeviceInfo(Dictionary<string, string> data);
}
