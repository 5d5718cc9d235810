/// <summary>
/// Which working keys a key block carries, as TlvCodec2.ToPadKind reads it from a digit.
/// </summary>
internal enum PadKind
{
    NONE, TAK, TEK, TPK, TAK_TEK, TAK_TPK, TEK_TPK
}
