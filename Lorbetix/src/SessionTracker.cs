/// <summary>
/// What the session has learnt of the reader it talks to: the raw identity bytes and the model
/// text (hex). Both are empty until set, and Reset empties them again.
/// </summary>
internal sealed class SessionTracker
{
    private byte[] bytes = new byte[0];
    private string modelData = string.Empty;

    internal void Reset()
    {
        bytes = new byte[0];
        modelData = string.Empty;
    }

    internal byte[] GetBytes()
    {
        return bytes;
    }

    internal string GetModelData()
    {
        return modelData;
    }
}
