/// <summary>
/// Sends a value with its signature (CardReaderController.RunSignOperation).
/// </summary>
internal sealed class SignCommand : CommandBase
{
    internal SignCommand(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    /// <summary>
    /// Neither value is checked here; both go on to SendFields as given.
    /// </summary>
    internal void SendSignedValue(string first, string second)
    {
        // After the command code, each value follows its own label key: the first value after the
        // first key, then the second after the second.
        SendFields(CommandCodes.emy, ResourceKeys.LookupText185, first, ResourceKeys.LookupText168, second);
    }
}
