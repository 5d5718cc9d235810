using System.Collections.Generic;

/// <summary>
/// Where the wisepad engine sends results that skip the event listener (the silent device-info
/// reply and the online-request results); the facade's DeviceEventRelay implements it.
/// </summary>
internal interface IDeviceEvents
{
    void __n9c1bcabdb51dcb78547f21f0(bool success, string text);

    void __n9c1bcabdb51dcb78547f21f0(Dictionary<string, string> data);
}
