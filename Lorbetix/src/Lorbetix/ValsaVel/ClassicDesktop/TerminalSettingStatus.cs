/*
 * Setting update statuses, used alone or as dictionary values in the update callbacks; SUCCESS is
 * 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum TerminalSettingStatus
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
}
