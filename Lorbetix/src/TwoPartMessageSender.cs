/// <summary>
/// Shows a message of two lines on the reader (CardReaderController.RunComputerOperation).
/// </summary>
internal sealed class TwoPartMessageSender : CommandBase
{
    internal TwoPartMessageSender(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal void SendMessage(string first, string second)
    {
        SendFields(CommandCodes.DisplayText, ResourceKeys.LookupText388, first, ResourceKeys.LookupText388, second);
    }
}
