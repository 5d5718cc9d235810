/// <summary>
/// A store type the emvswipe engine reports with an id; DeviceCallbackRelay2 converts it for
/// ReportStoreResult, which is declared nowhere. The code names no member and maps it to no public
/// enum, so it has none.
/// </summary>
internal enum TlvData
{
}
