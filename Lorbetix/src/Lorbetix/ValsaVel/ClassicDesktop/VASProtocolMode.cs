/*
 * VAS protocol modes: URL at 0, FULL at 1 and SERVER at 2.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum VASProtocolMode
    {
        URL, FULL, SERVER
    }
}
