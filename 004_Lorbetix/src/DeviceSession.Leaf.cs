/// <summary>
/// The facade's session state; DeviceSession.cs holds it and comes into the build with the facade
/// (it names BBDeviceController). The emvswipe engine only passes the object along, so this part
/// lets it name the type until then.
/// </summary>
internal sealed partial class DeviceSession
{
}
