/// <summary>
/// Powers the reader on the audio jack while DeviceSession2 is ready (PowerOn) and stops (PowerOff).
/// </summary>
internal sealed class PowerController
{
    internal PowerController(DeviceSession2 owner)
    {
    }

    internal void PowerOn()
    {
        AudioJack.Power(true);
    }

    internal void PowerOff()
    {
        AudioJack.Power(false);
    }
}
