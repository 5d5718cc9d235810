/// <summary>
/// The beep setting DeviceController.SetBeepMode converts to the session's BeepMode. The code names
/// no member and maps it to no public enum, so it has none.
/// </summary>
internal enum BeepSetting
{
}
