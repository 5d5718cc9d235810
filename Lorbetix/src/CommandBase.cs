using System.Collections.Generic;

/// <summary>
/// The base of the reader commands built outside CardReaderController: each shares the engine
/// (ErrorLogger, its error report), the controller (ReaderLock, whose lock and checks guard the
/// send) and the transport (MessageBus).
/// </summary>
internal abstract class CommandBase
{
    protected readonly AudioHost ErrorLogger;
    protected readonly CardReaderController ReaderLock;
    protected readonly AudioSink MessageBus;

    protected CommandBase(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
    {
        ErrorLogger = audioHost;
        ReaderLock = controller;
        MessageBus = audioSink;
    }

    /// <summary>
    /// Sends the command with the given fields, each text encoded as UTF-8 under its tag, as
    /// CardReaderController's own senders do; nothing goes out when the reader cannot take it.
    /// </summary>
    protected void SendFields(byte[] command, params string[] tagsAndTexts)
    {
        lock (ReaderLock.syncLock)
        {
            if (!ReaderLock.CanSend())
            {
                return;
            }
            string payload = string.Empty;
            for (int i = 0; i + 1 < tagsAndTexts.Length; i += 2)
            {
                string value = TlvCodec2.Utf8StringToHex(tagsAndTexts[i + 1]);
                payload = payload + tagsAndTexts[i] + TlvCodec2.EncodeLength(value.Length / 2) + value;
            }
            CardReaderController.SendCount = 0;
            CardReaderController.CurrentMessage = new CommandMessage(command, CardReaderController.DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            MessageBus.WriteMessage(CardReaderController.CurrentMessage);
        }
    }

    /// <summary>
    /// The settings as text, for the senders that take a string dictionary.
    /// </summary>
    protected static Dictionary<string, string> AsText(Dictionary<string, object> options)
    {
        Dictionary<string, string> text = new Dictionary<string, string>();
        foreach (KeyValuePair<string, object> entry in options)
        {
            text[entry.Key] = System.Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture);
        }
        return text;
    }
}
