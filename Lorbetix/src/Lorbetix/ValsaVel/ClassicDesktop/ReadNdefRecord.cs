/*
 * NDEF read selector; READ_1ST is 0 and READ_NEXT is 1, as in almelor.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum ReadNdefRecord
    {
        READ_1ST, READ_NEXT
    }
}
