using System.Collections.Generic;

/// <summary>
/// The object form of CardReaderController.RunFill: the settings go out as text.
/// </summary>
internal sealed class Filler : CommandBase
{
    internal Filler(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal void Fill(Dictionary<string, object> options)
    {
        ReaderLock.RunFill(AsText(options));
    }
}
