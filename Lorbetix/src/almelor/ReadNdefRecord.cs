/*
 * Internal NDEF read selector, with READ_1ST at 0 and READ_NEXT at 1.
 */
namespace almelor
{
    internal enum ReadNdefRecord
    {
        READ_1ST,
        READ_NEXT
    }
}
