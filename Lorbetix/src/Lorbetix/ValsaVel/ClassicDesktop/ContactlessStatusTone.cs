/*
 * Tones passed to onRequestProduceAudioTone; SUCCESS is 0 and ALERT is 1.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum ContactlessStatusTone
    {
        SUCCESS = 0,
        ALERT = 1
    }
}
