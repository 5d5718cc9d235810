/// <summary>
/// A value the emvswipe engine reports alone; DeviceCallbackRelay2 converts it for ReportKeyInfo,
/// which is declared nowhere. The code names no member and maps it to no public enum, so it has
/// none.
/// </summary>
internal enum KeyInfo
{
}
