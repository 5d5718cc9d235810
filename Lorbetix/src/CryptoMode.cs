/// <summary>
/// The card-data encryption mode of a session. The members are those its callers use.
/// </summary>
internal enum CryptoMode
{
    None,
    Dual,
    Single04,
    Single08,
    Single10,
    Single12,
    Single14,
    Single17
}
