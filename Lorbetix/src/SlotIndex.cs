/// <summary>
/// A result the emvswipe engine reports with a number; DeviceCallbackRelay2 converts it for
/// ReportSlotResult, which is declared nowhere. The code names no member and maps it to no public
/// enum, so it has none.
/// </summary>
internal enum SlotIndex
{
}
