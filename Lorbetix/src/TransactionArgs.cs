/// <summary>
/// An error the emvswipe engine reports with an id; DeviceCallbackRelay2 converts it for
/// ReportErrorWithId, which is declared nowhere. The code names no member and maps it to no public
/// enum, so it has none.
/// </summary>
internal enum TransactionArgs
{
}
