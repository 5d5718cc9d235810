namespace melmelor
{
    /// <summary>
    /// This is an enum with possible payment interfaces
    /// </summary>
    public enum PaymentInterface
    {
        /// <summary>
        /// Indicates ICC
        /// </summary>
        ICC = 0,
        /// <summary>
        /// Indicates SAM
        /// </summary>
        SAM,
        /// <summary>
        /// Indicates RF
        /// </summary>
        RF,
        /// <summary>
        /// Indicates Mifare
        /// </summary>
        MIFARE
    }
}
