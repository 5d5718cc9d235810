/// <summary>
/// The emvswipe engine's LED mode in an LED settings map (LedMapper.ToLedState makes it from the
/// public LEDMode, DeviceController.SetLeds turns it into almelor.LEDMode); the members follow the
/// public LEDMode in its order.
/// </summary>
internal enum LedState
{
    DEFAULT,
    ON,
    OFF,
    FLASH
}
