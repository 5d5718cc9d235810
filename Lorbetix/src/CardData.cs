/// <summary>
/// Every field starts out empty, never null.
/// </summary>
sealed class CardData
{
    internal string DataField01 = string.Empty;
    internal string DataField02 = string.Empty;
    internal string DataField03 = string.Empty;
    internal string DataField04 = string.Empty;
    internal string DataField05 = string.Empty;
    internal string DataField06 = string.Empty;
    internal string DataField07 = string.Empty;

    public CardData()
    {
    }
}
