/// <summary>
/// The wisepad engine's class; PaymentTerminal.cs, the engine itself, is not in the build yet. This
/// part holds only the member the built leaf files call (FrameParser): StartErrorRequest, the
/// engine's error report, which writes the report to the Logger until the engine issue brings the
/// rest of the class and routes it to the listener.
/// </summary>
internal sealed partial class PaymentTerminal
{
	internal void StartErrorRequest(DeviceError error, string text)
	{
		Logger.WriteLog(string.Concat(error, " ", text));
	}
}
