/// <summary>
/// Turns the reader's enabled state on or off (CardReaderController.DispatchFlagRequest).
/// </summary>
internal sealed class FlagRequest : CommandBase
{
    internal FlagRequest(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal void Send(bool enable)
    {
        ReaderLock.SendEnabledState(enable);
    }
}
