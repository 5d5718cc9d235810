using System.Collections.Generic;

/// <summary>
/// The object form of CardReaderController.RunBind: the settings go out as text.
/// </summary>
internal sealed class Binder : CommandBase
{
    internal Binder(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal void Bind(Dictionary<string, object> options)
    {
        ReaderLock.RunBind(AsText(options));
    }
}
