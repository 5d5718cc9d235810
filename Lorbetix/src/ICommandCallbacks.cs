using System.Collections.Generic;

/// <summary>
/// Where the engine reports the result of a raw command: a success flag with the reply's TLV text,
/// and the reply's tags as a dictionary. ControllerAdapter implements it.
/// </summary>
internal interface ICommandCallbacks
{
    void OnRawCommandResult(bool success, string text);

    void OnRawCommandFields(Dictionary<string, string> data);
}
