/// <summary>
/// The engine's VAS result, reported with a data map; the members follow the public VASResult in
/// its order.
/// </summary>
internal enum ConfigData
{
    SUCCESS,
    VAS_DATA_NOT_FOUND,
    VAS_DATA_NOT_ACTIVATED,
    USER_INTERVENTION_REQUIRED,
    INCORRECT_COMMAND_DATA,
    UNSUPPORTED_APP_VERSION,
    NON_VAS_CARD_DETECTED
}
