/// <summary>
/// The card status of a reader reply. The members are those its callers use.
/// </summary>
internal enum ResponseStatus
{
    CardInserted,
    NoCard
}
