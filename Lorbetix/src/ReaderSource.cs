/// <summary>
/// An unlock status the emvswipe engine reports with a message; DeviceCallbackRelay2 only logs it.
/// The code names no member and maps it to no public enum, so it has none.
/// </summary>
internal enum ReaderSource
{
}
