/// <summary>
/// The audio-jack settings and the audio session flags: the input sample rate, the channel count
/// handed to the resampler, the leading and trailing padding in milliseconds of output, and whether
/// an audio session is open.
/// </summary>
internal static class AudioConfig
{
    internal static double InputSampleRate = 44100.0;
    internal static int ChannelCount = 1;
    internal static int LeadingPaddingMs = 0;
    internal static int TrailingPaddingMs = 0;
    internal static bool IsAudioSessionOpen;
    internal static bool IsRunning;
    internal static string SessionName;
    internal static bool DisplayReady;

    /// <summary>
    /// Ends the audio session.
    /// </summary>
    internal static void End()
    {
        IsAudioSessionOpen = false;
        IsRunning = false;
    }

    /// <summary>
    /// Marks the named session as running and the audio session as open.
    /// </summary>
    internal static void Begin(string name)
    {
        SessionName = name;
        IsRunning = true;
        IsAudioSessionOpen = true;
    }

    internal static void SetDisplayReady(bool ready)
    {
        DisplayReady = ready;
    }
}
