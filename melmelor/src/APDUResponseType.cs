/*
 * Enumerates three APDU response kinds: Clear, or one of two encryption variants.
 */
namespace melmelor
{
    public enum APDUResponseType
    {
        Clear,
        RoamEncryption,
        OnGuardEncryption
    }
}
