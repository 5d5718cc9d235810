/// <summary>
/// One CA public key record, as hex strings (the seven fields of the public CAPK). The almelor
/// code names it CapkEntry with the fields fco-fcu (key type, RID, index, exponent, modulus,
/// checksum, expiry date, as TlvCodec2.IsValidKeySet and ComputeKeyDigest show); the wisepad code
/// (PaymentTerminal) names them eeb-eeh in this class's order.
/// </summary>
internal sealed class CapkRecord
{
    internal string Rid = string.Empty;
    internal string Index = string.Empty;
    internal string HashAlgorithm = string.Empty;
    internal string Exponent = string.Empty;
    internal string Modulus = string.Empty;
    internal string Checksum = string.Empty;
    internal string ExpiryDate = string.Empty;

    internal string KeyIndex { get { return Index; } set { Index = value; } }
    internal string KeyType { get { return HashAlgorithm; } set { HashAlgorithm = value; } }
    internal string fco { get { return HashAlgorithm; } set { HashAlgorithm = value; } }
    internal string fcp { get { return Rid; } set { Rid = value; } }
    internal string fcq { get { return Index; } set { Index = value; } }
    internal string fcr { get { return Exponent; } set { Exponent = value; } }
    internal string fcs { get { return Modulus; } set { Modulus = value; } }
    internal string fct { get { return Checksum; } set { Checksum = value; } }
    internal string fcu { get { return ExpiryDate; } set { ExpiryDate = value; } }
    internal string eeb { get { return Rid; } set { Rid = value; } }
    internal string eec { get { return Index; } set { Index = value; } }
    internal string eed { get { return HashAlgorithm; } set { HashAlgorithm = value; } }
    internal string eee { get { return Exponent; } set { Exponent = value; } }
    internal string eef { get { return Modulus; } set { Modulus = value; } }
    internal string eeg { get { return Checksum; } set { Checksum = value; } }
    internal string eeh { get { return ExpiryDate; } set { ExpiryDate = value; } }
}
