/// <summary>
/// Asks the reader for its status (CardReaderController.RunRefresh).
/// </summary>
internal sealed class Refresher : CommandBase
{
    internal Refresher(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal void RequestStatus()
    {
        SendFields(CommandCodes.QueryStatus);
    }
}
