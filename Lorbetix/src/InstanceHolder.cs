using System;

/// <summary>
/// The background task CardReaderController.StartBackgroundTask starts, and its cached delegate:
/// it opens an unnamed audio session.
/// </summary>
internal sealed class InstanceHolder
{
    internal static readonly InstanceHolder Instance = new InstanceHolder();
    internal static Action Callback;

    internal void Run()
    {
        AudioConfig.Begin(string.Empty);
    }
}
