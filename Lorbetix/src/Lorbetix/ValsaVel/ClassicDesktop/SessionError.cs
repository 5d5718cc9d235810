/*
 * Session errors for onSessionError; OK comes last with value 4, not 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum SessionError
    {
        FIRMWARE_NOT_SUPPORTED,
        INVALID_SESSION,
        INVALID_VENDOR_TOKEN,
        SESSION_NOT_INITIALIZED,
        OK
    }
}
