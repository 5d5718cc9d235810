using System.Collections.Generic;

/// <summary>
/// Where DeviceController sends a raw command's result: a success flag with the reply's text, and
/// the reply's fields. AudioChannel implements it for the facade.
/// </summary>
internal interface AudioChannelType
{
    void prepareOnlineProcessReturned(bool success, string text);

    void displayOnlinePin(Dictionary<string, string> data);
}
