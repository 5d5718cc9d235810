using System.Collections.Generic;

/// <summary>
/// The object form of CardReaderController.RunImport: the settings go out as text.
/// </summary>
internal sealed class Importer : CommandBase
{
    internal Importer(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal void Import(Dictionary<string, object> options)
    {
        ReaderLock.RunImport(AsText(options));
    }
}
