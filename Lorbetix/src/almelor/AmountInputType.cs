/*
 * Internal copy of the amount input kinds, with explicit values 0 to 5.
 */
namespace almelor
{
    internal enum AmountInputType
    {
        AMOUNT_ONLY = 0,
        AMOUNT_AND_CASHBACK = 1,
        CASHBACK_ONLY = 2,
        TIPS_ONLY = 3,
        AMOUNT_AND_TIPS = 4,
        AMOUNT_AND_TIPS_IN_PERCENTAGE = 5,
    }
}
