/// <summary>
/// Sends an amount with its cashback and currency (CardReaderController.RunAmountOperation).
/// </summary>
internal sealed class AmountCommand : CommandBase
{
    internal AmountCommand(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal void SendAmount(string first, string second, string third)
    {
        SendFields(CommandCodes.AmountValueA, ResourceKeys.LookupText37, first, ResourceKeys.LookupText227, second, ResourceKeys.LookupText96, third);
    }
}
