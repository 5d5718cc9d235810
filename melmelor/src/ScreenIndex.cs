namespace melmelor
{
    /// <summary>
    /// This is an enum of predefined screens.
    /// </summary>
    public enum ScreenIndex
    {
        /// <summary>
        /// Predefined screen for transaction declined
        /// </summary>
        DSP_EXT_DECLINED,
        /// <summary>
        /// Predefined screen for transaction declined + remove card notification
        /// </summary>
        DSP_EXT_DECLINEDRM,
        /// <summary>
        /// Predefined screen for transaction approved
        /// </summary>
        DSP_EXT_APPROVED,
        /// <summary>
        /// Predefined screen for transaction approved + remove card notification
        /// </summary>
        DSP_EXT_APPROVEDRM,
        /// <summary>
        /// Predefined screen for transaction complete
        /// </summary>
        DSP_EXT_COMPLETE,
        /// <summary>
        /// Predefined screen for transaction processing
        /// </summary>
        DSP_EXT_PROCESSING,
        /// <summary>
        /// Predefined screen for transaсtion request processing
        /// </summary>
        DSP_EXT_PROCESSING2,
        /// <summary>
        /// Predefined screen for transaсtion request authorizing
        /// </summary>
        DSP_EXT_AUTHORISING2,
        /// <summary>
        /// Predefined screen for transaction declined of not supported
        /// </summary>
        DSP_EXT_NOTSUPPORTED,
        /// <summary>
        /// Predefined screen for transaction declined of not supported + remove card notification
        /// </summary>
        DSP_EXT_NOTSUPPORTEDRM,
        /// <summary>
        /// Predefined screen for card errors
        /// </summary>
        DSP_EXT_CARD_ERROR,
        /// <summary>
        /// Predefined screen for card errors + remove card notification
        /// </summary>
        DSP_EXT_CARD_ERRORRM,
        /// <summary>
        /// Predefined screen for transaction not accepted
        /// </summary>
        DSP_EXT_NOT_ACCEPTED,
        /// <summary>
        /// Predefined screen for transaction not accepted remove card notification
        /// </summary>
        DSP_EXT_NOT_ACCEPTEDRM,
        /// <summary>
        /// Predefined screen for transaction canceled
        /// </summary>
        DSP_EXT_CANCELED,
        /// <summary>
        /// Predefined screen for transaction canceled + remove card notification
        /// </summary>
        DSP_EXT_CANCELEDRM
    }
}
