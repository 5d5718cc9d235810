/*
 * Amount prompt kinds for onRequestOtherAmount; ordinals 0 to 5 match almelor's values.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum AmountInputType
    {
        AMOUNT_ONLY,
        AMOUNT_AND_CASHBACK,
        CASHBACK_ONLY,
        TIPS_ONLY,
        AMOUNT_AND_TIPS,
        AMOUNT_AND_TIPS_IN_PERCENTAGE
    }
}
