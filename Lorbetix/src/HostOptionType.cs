/// <summary>
/// The emvswipe engine's NDEF read option in DeviceController.SendHostOptions, under the key that
/// CardReaderController encodes as a ReadNdefRecord; the members follow the public ReadNdefRecord
/// in its order.
/// </summary>
internal enum HostOptionType
{
    READ_1ST,
    READ_NEXT
}
