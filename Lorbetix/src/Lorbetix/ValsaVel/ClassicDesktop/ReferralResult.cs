/*
 * Referral outcomes, with APPROVED at 0 and DECLINED at 1.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum ReferralResult
    {
        APPROVED, DECLINED
    }
}
