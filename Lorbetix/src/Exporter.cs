/// <summary>
/// Asks the reader for its extended information (CardReaderController.RunExport).
/// </summary>
internal sealed class Exporter : CommandBase
{
    internal Exporter(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal void RequestExtendedInfo()
    {
        SendFields(CommandCodes.ExtendedInfo);
    }
}
