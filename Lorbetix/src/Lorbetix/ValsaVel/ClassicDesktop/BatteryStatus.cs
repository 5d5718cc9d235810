/*
 * Battery levels reported through onBatteryLow; LOW is 0, CRITICALLY_LOW is 1.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
  public enum BatteryStatus
  {
    LOW,
    CRITICALLY_LOW
  }
}
