/*
 * Transaction outcomes passed to onReturnTransactionResult; values are implicit, with APPROVED at
 * 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum TransactionResult
    {
        APPROVED,
        TERMINATED,
        DECLINED,
        CANCELED_OR_TIMEOUT,
        CAPK_FAIL,
        NOT_ICC,
        SELECT_APP_FAIL,
        DEVICE_ERROR,
        APPLICATION_BLOCKED,
        ICC_CARD_REMOVED,
        CARD_BLOCKED,
        CARD_NOT_SUPPORTED,
        CONDITION_NOT_SATISFIED,
        INVALID_ICC_DATA,
        MISSING_MANDATORY_DATA,
        NO_EMV_APPS,
        CARD_SCHEME_NOT_MATCHED,
        /// <summary>
        /// CANCELED (17) and TIMEOUT (18) are separate from the combined CANCELED_OR_TIMEOUT (3).
        /// </summary>
        CANCELED,
        TIMEOUT
    }
}
