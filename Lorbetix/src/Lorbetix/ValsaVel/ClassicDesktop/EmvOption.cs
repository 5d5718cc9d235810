/*
 * EMV start options; START is 0 and START_WITH_FORCE_ONLINE is 1, as in almelor.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum EmvOption
    {
        START,
        START_WITH_FORCE_ONLINE
    }
}
