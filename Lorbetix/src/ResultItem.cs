/// <summary>
/// The emvswipe engine's terminal-setting status, reported alone, with a text or per tag in a map
/// (DeviceCallbackRelay2 passes it to ReportSettingStatus); the members follow the public
/// TerminalSettingStatus in its order.
/// </summary>
internal enum ResultItem
{
    SUCCESS,
    TAG_NOT_FOUND,
    LENGTH_INCORRECT,
    TLV_INCORRECT,
    BOOTLOADER_NOT_SUPPORT,
    TAG_NOT_ALLOWED_TO_ACCESS,
    USER_DEFINED_DATA_NOT_ENALBLED,
    TAG_NOT_WRITTEN_CORRECTLY,
    INVALID_VALUE
}
