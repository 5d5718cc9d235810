/// <summary>
/// The wisepad engine's print result; the members follow the public PrintResult in its order.
/// </summary>
internal enum EmvRecord
{
    SUCCESS,
    NO_PAPER_OR_COVER_OPENED,
    WRONG_PRINTER_COMMAND,
    OVERHEAT,
    PRINTER_ERROR
}
