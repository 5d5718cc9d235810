/*
 * Overrides DeriveKey to return a reply packet that MessageCodec builds from the base class's
 * Command and Status.
 */
using ByteDecoder = MessageCodec;

internal sealed class DerivedKeyProvider : KeyDerivationBase
{
    internal DerivedKeyProvider(byte first, byte second) : base(first, second)
    {
    }

    internal override byte[] DeriveKey()
    {
        return ByteDecoder.BuildReplyPacket(Command, Status);
    }
}
