/*
 * VAS terminal modes, from VAS at 0 to PAYMENT at 3, as in almelor.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum VASTerminalMode
    {
        VAS,
        DUAL,
        SINGLE,
        PAYMENT
    }
}
