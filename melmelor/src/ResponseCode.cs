namespace melmelor
{
    /// <summary>
    /// This is an enum with possible response codes
    /// </summary>
    public enum ResponseCode
    {
        /// <summary>
        /// Indicates success
        /// </summary>
        Success = 0,
        /// <summary>
        /// Indicates that the response is suspended
        /// </summary>
        Suspended = 1,
        /// <summary>
        /// Indicates a general error
        /// </summary>
        Error = 2
    }
}
