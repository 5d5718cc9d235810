/*
 * Transport kinds for the device link, with NONE as ordinal 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum ConnectionMode
    {
        NONE, AUDIO, BLUETOOTH, SERIAL, USB
    }
}
