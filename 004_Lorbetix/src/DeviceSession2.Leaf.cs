using System.Collections.Generic;

/// <summary>
/// The emvswipe engine's class; DeviceSession2.cs, the engine itself, is not in the build yet. This
/// part holds only the members the built leaf files call (PacketDecoder): StartErrorAsync, the
/// engine's error report, which writes the report to the Logger until the engine issue brings the
/// rest of the class and routes it to the event sink, and ParseKeyValues, moved here from
/// DeviceSession2.cs.
/// </summary>
internal sealed partial class DeviceSession2 {
    internal void StartErrorAsync(ErrorCode2 arg0, string arg1) {
        Logger.WriteLog(string.Concat(arg0, " ", arg1));
    }
    internal static Dictionary<string, string> ParseKeyValues(string arg0) {
        return TlvDecoder.BuildFieldMap(arg0);
    }
}
