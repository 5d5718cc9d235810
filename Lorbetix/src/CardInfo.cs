/// <summary>
/// A card notice. The members are those its callers use.
/// </summary>
internal enum CardInfo
{
    Inserted,
    NoCard
}
