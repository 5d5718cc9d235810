/// <summary>
/// Reports itself unsupported and unavailable; Start, Stop and the private method do nothing.
/// </summary>
internal sealed class NoOpHandler
{
    public NoOpHandler()
    {
    }

    internal void Start()
    {
    }

    internal void Stop()
    {
    }

    private void ProcessEncryptedUserSrd()
    {
    }

    public bool IsSupported()
    {
        return false;
    }

    public bool IsAvailable()
    {
        return false;
    }
}
