/*
 * PIN pad rotations; each value counts quarter turns, so ROTATION_270 is 3.
 */
namespace almelor
{
    internal enum PinEntryOrientation
    {
        ROTATION_0 = 0,
        ROTATION_90 = 1,
        ROTATION_180 = 2,
        ROTATION_270 = 3
    }
}
