/*
 * Characters for currency text, numbered in declaration order.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    /**
	 * Currency character set.
	 */
    public enum CurrencyCharacter
    {
        /// <summary>
        /// A to Z take 0 to 25, so RUPEE is 26 and PESO is 43.
        /// </summary>
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, RUPEE, YEN, POUND, EURO, WON, DIRHAM, RIYAL, RIYAL_2,
        DOLLAR, SPACE, SLASH_AND_DOT, DOT, YUAN, NEW_SHEKEL, DONG, RUPIAH, SOL, PESO
    }
}
