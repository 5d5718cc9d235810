/// <summary>
/// Thrown by TlvCodec2.HexStringToBytes for a character that is not a hex digit.
/// </summary>
internal sealed class HexFormatException : System.Exception
{
}
