/*
 * PIN entry sources sent with onRequestPinEntry; PHONE is 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum PinEntrySource
    {
        PHONE,
        KEYPAD,
        SMARTPOS
    }
}
