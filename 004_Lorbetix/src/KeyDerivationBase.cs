/// <summary>
/// Base of the wisepad packets: a command byte (eex) and a status byte (eey), read back by
/// eez() and efa(). A subclass gives the packet's bytes through DeriveKey().
/// </summary>
internal abstract class KeyDerivationBase
{
    internal byte eex;
    internal byte eey;

    internal KeyDerivationBase(byte command, byte status)
    {
        this.eex = command;
        this.eey = status;
    }

    internal byte eez()
    {
        return eex;
    }

    internal byte efa()
    {
        return eey;
    }

    internal abstract byte[] DeriveKey();
}
