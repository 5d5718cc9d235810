namespace melmelor
{
    /// <summary>
    /// This is an enum with options for ByPass PIN
    /// </summary>
    public enum PinByPassOption
    {
        /// <summary>
        /// Indicates use the default settings
        /// </summary>
        PinByPassOptionDefault = 0,
        /// <summary>
        /// Indicates that PIN bypass is not allowed
        /// </summary>
        PinByPassOptionNotAllowed = 1,
        /// <summary>
        /// Indicates that PIN bypass is allowed via the enter key
        /// </summary>
        PinByPassOptionAllowedEnterKey = 2,
        /// <summary>
        /// Indicates that PIN bypass is allowed via the red key
        /// </summary>
        PinByPassOptionAllowedRedKey = 3
    }
}
