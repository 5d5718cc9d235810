/// <summary>
/// Ignores its constructor arguments and returns fixed values: retry count 0, timeout 1000, buffer
/// size 100, and 10 for both ratio and scale. Its two string fields are never assigned.
/// </summary>
internal sealed class ReaderConfig
{
    private string primaryText;
    private string secondaryText;

    internal ReaderConfig(string first, string second, ConnectionMode2 mode)
    {
    }

    internal int GetRetryCount()
    {
        return 0;
    }

    internal int GetTimeoutMs()
    {
        return 1000;
    }

    internal int GetBufferSize()
    {
        return 0x64;
    }

    internal double GetRatio()
    {
        return 10;
    }

    internal double GetScale()
    {
        return 10;
    }
}
