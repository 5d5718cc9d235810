/// <summary>
/// Asks the reader to store its configuration record (CardReaderController.RunSync).
/// </summary>
internal sealed class Saver : CommandBase
{
    internal Saver(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal void SaveConfigRecord()
    {
        SendFields(CommandCodes.ConfigRecord);
    }
}
