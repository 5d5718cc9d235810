/// <summary>
/// Shows one line on the reader (CardReaderController.RunLineOperation).
/// </summary>
internal sealed class LineCommand : CommandBase
{
    internal LineCommand(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal void DisplayLine(string line)
    {
        SendFields(CommandCodes.DisplayText, ResourceKeys.LookupText388, line);
    }
}
