/// <summary>
/// A key format the emvswipe engine reports with a KSN and a length; DeviceController ignores it
/// and DeviceCallbackRelay2 only logs it. The code names no member and maps it to no public enum,
/// so it has none.
/// </summary>
internal enum DeviceEventArgs
{
}
