using System.Collections.Generic;

/// <summary>
/// Checks a configuration before it is sent: every value must encode as reader bytes.
/// </summary>
internal sealed class ConfigValidator : CommandBase
{
    internal ConfigValidator(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    internal bool Validate(Dictionary<string, object> config)
    {
        if (config == null)
        {
            ErrorLogger.Log(LogLevel.InvalidInput, string.Empty);
            return false;
        }
        foreach (object value in config.Values)
        {
            if (TlvCodec2.EncodeByType(value, typeof(byte[])) == null)
            {
                ErrorLogger.Log(LogLevel.InvalidInput, string.Empty);
                return false;
            }
        }
        return true;
    }
}
