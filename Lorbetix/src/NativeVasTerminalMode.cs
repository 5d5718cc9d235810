/// <summary>
/// The emvswipe engine's VAS terminal mode (LedMapper.toNativeType makes it from the public
/// VASTerminalMode, DeviceController.StartVas turns it into almelor.VASTerminalMode); the members
/// follow the public VASTerminalMode in its order.
/// </summary>
internal enum NativeVasTerminalMode
{
    VAS,
    DUAL,
    SINGLE,
    PAYMENT
}
