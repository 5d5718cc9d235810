/*
 * Key usage codes numbered 0 to 2 in the order TEK, TAK, TPK.
 */
namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public enum EncryptionKeyUsage
    {
        TEK, TAK, TPK
    }
}
