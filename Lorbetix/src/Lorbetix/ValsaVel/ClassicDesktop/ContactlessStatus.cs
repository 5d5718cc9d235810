/*
 * Contactless states passed to onRequestDisplayLEDIndicator, with explicit values 0 to 5.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum ContactlessStatus
    {
        NOT_READY = 0,
        IDLE = 1,
        READY_TO_READ = 2,
        PROCESSING = 3,
        CARD_READ_SUCCESS = 4,
        PROCESSING_ERROR_OR_CARD_NOT_REMOVED = 5,
    }
}
