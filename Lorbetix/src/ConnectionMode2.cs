/// <summary>
/// The connection mode handed to CardReaderController.SetConnectionParameters and the audio
/// channel settings. None is the only value the code names.
/// </summary>
internal enum ConnectionMode2
{
    None
}
