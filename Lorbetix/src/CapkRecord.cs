/// <summary>
/// One CA public key record, as hex strings (the seven fields of the public CAPK). The almelor
/// code names it CapkEntry with the Entry fields (key type, RID, index, exponent, modulus,
/// checksum, expiry date, as TlvCodec2.IsValidKeySet and ComputeKeyDigest show); the wisepad code
/// (PaymentTerminal) names them the Capk fields, in this class's order.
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
    internal string EntryKeyType { get { return HashAlgorithm; } set { HashAlgorithm = value; } }
    internal string EntryRid { get { return Rid; } set { Rid = value; } }
    internal string EntryIndex { get { return Index; } set { Index = value; } }
    internal string EntryExponent { get { return Exponent; } set { Exponent = value; } }
    internal string EntryModulus { get { return Modulus; } set { Modulus = value; } }
    internal string EntryChecksum { get { return Checksum; } set { Checksum = value; } }
    internal string EntryExpiryDate { get { return ExpiryDate; } set { ExpiryDate = value; } }
    internal string CapkRid { get { return Rid; } set { Rid = value; } }
    internal string CapkIndex { get { return Index; } set { Index = value; } }
    internal string CapkHashAlgorithm { get { return HashAlgorithm; } set { HashAlgorithm = value; } }
    internal string CapkExponent { get { return Exponent; } set { Exponent = value; } }
    internal string CapkModulus { get { return Modulus; } set { Modulus = value; } }
    internal string CapkChecksum { get { return Checksum; } set { Checksum = value; } }
    internal string CapkExpiryDate { get { return ExpiryDate; } set { ExpiryDate = value; } }
}
