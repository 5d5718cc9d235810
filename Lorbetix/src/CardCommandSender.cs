/// <summary>
/// Sends the card payload request with no options (CardReaderController.RunLoader).
/// </summary>
internal sealed class CardCommandSender : CommandBase
{
    internal CardCommandSender(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal void SendRequest()
    {
        SendFields(CommandCodes.CardPayload);
    }
}
