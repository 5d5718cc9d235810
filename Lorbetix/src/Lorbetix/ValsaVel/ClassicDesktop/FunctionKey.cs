/*
 * Function keys reported through onReturnFunctionKey, from F1 at 0 to F4 at 3.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum FunctionKey
    {
        F1,
        F2,
        F3,
        F4
    }
}
