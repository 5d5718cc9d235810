/*
 * VAS outcomes for onReturnVasResult, which are paired with a data dictionary; SUCCESS is 0.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum VASResult
    {
        SUCCESS, 
        VAS_DATA_NOT_FOUND, 
        VAS_DATA_NOT_ACTIVATED,
        USER_INTERVENTION_REQUIRED, 
        INCORRECT_COMMAND_DATA, 
        UNSUPPORTED_APP_VERSION,
        NON_VAS_CARD_DETECTED
    }
}
