namespace melmelor
{
    /// <summary>
    /// This interface reports the progress of the MPED.
    /// </summary>
    public interface ProgressHandler
    {
        /// <summary>
        /// onProgress is called when the MPED triggers state changes.
        /// When the MPED reports a DSP_Progress_ data object, that includes a message and percentage complete.
        /// Actual implementation depend on the DUT and therefore not all applications will report the same states.
        /// If no data object is received then message will be TRANSACTION_PROGRESS_UNKNOWN and 0 will be reported for the percentage complete.
        /// </summary>
        /// <param name="message">This is the progress message.</param>
        /// <param name="additionalMessage">This is a string that holds additional information on the progress that is being reported.</param>
        void onProgress(ProgressMessage message, string additionalMessage);
    }
}
