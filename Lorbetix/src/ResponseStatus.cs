/// <summary>
/// The card status of a reader reply, the status byte of its frame. The members are those its
/// callers use; 0 reports nothing about the card.
/// </summary>
internal enum ResponseStatus
{
    CardInserted = 1,
    NoCard = 2
}
