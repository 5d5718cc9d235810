/// <summary>
/// Base of the wisepad packets: a command byte and a status byte, read back by GetCommand()
/// and GetStatus(). A subclass gives the packet's bytes through DeriveKey().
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
