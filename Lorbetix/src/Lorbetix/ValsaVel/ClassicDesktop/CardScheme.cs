/*
 * Card scheme names, in the same order as wisepad_pcwd_ver1's CardScheme.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum CardScheme
    {
        VISA, MASTER, UNIONPAY
    }
}
