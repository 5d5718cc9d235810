using System.Collections.Generic;

/// <summary>
/// Where the engine reports the result of a raw command: a success flag with the reply's TLV text,
/// and the reply's tags as a dictionary. ControllerAdapter implements it.
/// </summary>
internal interface ICommandCallbacks
{
    void __n2193ac897680239bc534cec8(bool success, string text);

    void __n2193ac897680239bc534cec8(Dictionary<string, string> data);
}
