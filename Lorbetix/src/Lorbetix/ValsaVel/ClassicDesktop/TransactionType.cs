/*
 * Transaction kinds, from GOODS at 0 to REVERSAL at 9, in declaration order.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum TransactionType
    {
        GOODS,
        SERVICES,
        CASHBACK,
        INQUIRY,
        TRANSFER,
        PAYMENT,
        REFUND,
        CASH,
        VOID,
        REVERSAL
    }
}
