/// <summary>
/// Base of the wisepad packets: a command byte (eex) and a status byte (eey), read back by
/// eez() and efa(). A subclass gives the packet's bytes through DeriveKey().
/// </summary>
internal abstract class KeyDerivationBase
{
    internal byte Command;
    internal byte Status;

    internal KeyDerivationBase(byte command, byte status)
    {
        this.Command = command;
        this.Status = status;
    }

    internal byte GetCommand()
    {
        return Command;
    }

    internal byte GetStatus()
    {
        return Status;
    }

    internal abstract byte[] DeriveKey();
}
