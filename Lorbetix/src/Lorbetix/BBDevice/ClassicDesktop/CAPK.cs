namespace Lorbetix.BBDevice.ClassicDesktop
{
    using Lorbetix.ValsaVel.ClassicDesktop;

    /// <summary>
    /// All fields default to empty strings, never null, so callers can concatenate or compare them
    /// without null checks.
    /// </summary>
    public class CAPK
    {
        public string location = string.Empty;
        public string rid = string.Empty;
        public string index = string.Empty;
        public string exponent = string.Empty;
        public string modulus = string.Empty;
        public string checksum = string.Empty;
        public string size = string.Empty;
    }
    public class VASMerchantConfig
    {
        /// <summary>
        /// Defaults to the full protocol mode with empty filter, merchant ID and URL.
        /// </summary>
        public VASProtocolMode protocolMode = VASProtocolMode.FULL;
        public string filter = string.Empty;
        public string merchantID = string.Empty;
        public string url = string.Empty;
    }
}
