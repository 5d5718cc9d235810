/*
 * Internal VAS terminal modes, from VAS at 0 to PAYMENT at 3.
 */
namespace almelor
{
    internal enum VASTerminalMode
    {
        VAS,
        DUAL,
        SINGLE,
        PAYMENT
    }
}
