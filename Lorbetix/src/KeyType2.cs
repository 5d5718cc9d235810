/// <summary>
/// A value DeviceSession2 hands to its event sink with a text. The code names no member and maps it
/// to no public enum, so it has none.
/// </summary>
internal enum KeyType2
{
}
