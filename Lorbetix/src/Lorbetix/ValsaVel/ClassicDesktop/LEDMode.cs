/*
 * LED modes, from DEFAULT at 0 to FLASH at 3, in the same order as almelor.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum LEDMode
    {
        DEFAULT, ON, OFF, FLASH
    }
}
