namespace almelor
{
    /// <summary>
    /// The reader layer's transaction type: the public order, with REFUND_PURCHASE_RETURN added at
    /// the end.
    /// </summary>
    internal enum TransactionType2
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
        REVERSAL,
        REFUND_PURCHASE_RETURN
    }
}
