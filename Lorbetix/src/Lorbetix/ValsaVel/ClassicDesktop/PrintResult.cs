/*
 * Print outcomes for onReturnPrintResult; SUCCESS is 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum PrintResult
    {
        SUCCESS,
        NO_PAPER_OR_COVER_OPENED,
        WRONG_PRINTER_COMMAND,
        OVERHEAT,
        PRINTER_ERROR
    }
}
