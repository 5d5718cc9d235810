/// <summary>
/// The wisepad engine's battery report; the members follow the public BatteryStatus in its order.
/// </summary>
internal enum PayloadInfo
{
    LOW,
    CRITICALLY_LOW
}
