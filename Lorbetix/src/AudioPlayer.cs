using System;
using System.Linq;
using System.Windows.Forms;

using NAudio.Wave;

/// <summary>
/// Plays device buffers by resampling each one to outputRate and queuing it on the AudioStream it
/// owns.
/// </summary>
internal sealed class AudioPlayer : IPortWriter
{
    private AudioHost host;
    private AudioSink sink;
    private long lastPlayMs;
    private AudioStream stream;
    /// <summary>
    /// The stream is created before Configure runs so that it has its writer in place when it is set up
    /// with the three values and the mode.
    /// </summary>
    internal AudioPlayer(AudioHost host, AudioSink sink, string value1, string value2, string value3, ConnectionMode2 mode)
    {
        this.host = host;
        this.sink = sink;
        stream = new AudioStream(this);
        stream.Configure(value1, value2, value3, mode);
    }
    /// <summary>
    /// A pause longer than this between two PlayBuffer calls, in milliseconds, forces extra leading
    /// padding on the next buffer.
    /// </summary>
    private static readonly int GapThresholdMs = 8000;
    /// <summary>
    /// This lock is static, so queuing is serialized across every AudioPlayer instance, not only
    /// within one.
    /// </summary>
    private static readonly object SyncRoot = new object();
    /// <summary>
    /// This rate is static and shared by all instances; ReconfigureRate on any player changes the
    /// length used by every player.
    /// </summary>
    private static int outputRate = 48000;
    private void Log(string message)
    {
    }
    /// <summary>
    /// Any exception from stopping the stream is ignored, so Shutdown never throws.
    /// </summary>
    internal override void Shutdown()
    {
        try
        {
            stream.Stop();
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Returns true for every state in which the stream is starting, playing, paused or buffering.
    /// </summary>
    private bool IsActive()
    {
        Log(StringTable.fns(-1170959009));
        if (stream.GetPlaybackState() == AudioStream.fo.Starting || stream.GetPlaybackState() == AudioStream.fo.Playing || stream.GetPlaybackState() == AudioStream.fo.Paused || stream.GetPlaybackState() == AudioStream.fo.Buffering)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Waits until HasQueuedSamples() reports false, checking every 50 ms. Exceptions are ignored and the result
    /// is always 0.
    /// </summary>
    internal override int Drain()
    {
        try
        {
            if (IsActive())
            {
                // Flush is called only when the stream is active, so a stream that is already idle
                // is not touched here.
                stream.Flush();
            }
            while (stream.HasQueuedSamples())
            {
                System.Threading.Thread.Sleep(50);
            }
        }
        catch (Exception)
        {
        }
        return 0;
    }
    internal override void PlayBuffer(byte[] buffer)
    {
        int leading = AudioConfig.LeadingPaddingMs;
        int trailing = AudioConfig.TrailingPaddingMs;
        // A tick is 100 ns, so dividing by 10000 gives milliseconds. DateTime.Now is local time,
        // so a clock change can make the gap look larger or negative.
        long nowMs = DateTime.Now.Ticks / 10000L;
        // On the first call lastPlayMs is 0, so the gap is always over the threshold and the first
        // buffer gets at least 16 units of leading padding.
        if (nowMs - lastPlayMs > GapThresholdMs)
        {
            leading = Math.Max(leading, 16);
        }
        // The time is recorded before resampling, so the gap is measured between the starts of
        // successive calls.
        lastPlayMs = nowMs;
        // At an input rate of 11025 both paddings are made four times larger, for example a
        // leading value of 16 becomes 64.
        if (AudioConfig.InputSampleRate == 11025.0)
        {
            leading *= 4;
            trailing *= 4;
        }
        Log(StringTable.fns(-1170958978));
        byte[] resampled = AudioResampler.Resample(buffer, AudioConfig.InputSampleRate, false, leading, trailing, AudioConfig.ChannelCount);
        // The length is computed at 2 bytes per output sample, plus 50 ms. For example 96000 bytes
        // at 48000 Hz gives 1000 + 50 = 1050 ms. The value is only logged.
        int durationMs = (int)Math.Ceiling(1000.0 * resampled.Length / (outputRate * 2.0)) + 50;
        Log(string.Concat(StringTable.fns(-1170958959), durationMs));
        // Holding the shared lock keeps buffers from different threads from interleaving in the
        // stream queue.
        lock (SyncRoot)
        {
            stream.QueueSamples(resampled);
        }
    }
    /// <summary>
    /// The rate is read from the stream first, the resampler is then switched to it, and the host
    /// is told last, so later buffers are already produced at the new rate.
    /// </summary>
    internal void ReconfigureRate()
    {
        outputRate = stream.GetSampleRate();
        AudioResampler.SetOutputRate(outputRate);
        host.OnSampleRateChanged(stream);
    }
    internal void Finish()
    {
        host.OnPlaybackFinished();
    }
}
