/// <summary>
/// A KSN type the emvswipe engine reports with a data map; DeviceCallbackRelay2 converts it for
/// ReportKsnResult, which is declared nowhere. The code names no member and maps it to no public
/// enum, so it has none.
/// </summary>
internal enum TransactionRecord
{
}
