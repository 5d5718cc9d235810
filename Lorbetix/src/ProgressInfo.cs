/// <summary>
/// The engine's account-selection result, reported with the selected account; the members follow
/// the public AccountSelectionResult in its order.
/// </summary>
internal enum ProgressInfo
{
    SUCCESS,
    CANCEL,
    TIMEOUT,
    INVALID_SELECTION
}
