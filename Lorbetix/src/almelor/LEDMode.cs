/*
 * Internal LED modes, from DEFAULT at 0 to FLASH at 3.
 */
namespace almelor
{
    internal enum LEDMode
    {
        DEFAULT,
        ON,
        OFF,
        FLASH
    }
}
