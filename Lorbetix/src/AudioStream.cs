using System;
using System.Threading;

using NAudio.Wave;

/// <summary>
/// The audio-jack output of an AudioPlayer: 16-bit mono PCM at the output rate is queued on a
/// BufferedWaveProvider that the output device pulls. The device is NullWaveOut, the stand-in for
/// the sound device.
/// </summary>
internal sealed class AudioStream
{
    internal enum fo
    {
        Stopped,
        Starting,
        Playing,
        Paused,
        Buffering
    }

    private readonly AudioPlayer writer;
    private BufferedWaveProvider queue;
    private IWavePlayer player;
    private ConnectionMode2 mode;
    private int rate = 48000;
    private bool started;

    internal AudioStream(AudioPlayer writer)
    {
        this.writer = writer;
    }

    /// <summary>
    /// Sets the stream up: value1 names the output device, value2 is the output rate in Hz (48000
    /// when empty or not a number) and value3 the latency in ms (100 when empty or not a number).
    /// Playback starts with the first queued samples.
    /// </summary>
    internal void Configure(string value1, string value2, string value3, ConnectionMode2 mode)
    {
        int parsed;
        rate = int.TryParse(value2, out parsed) && parsed > 0 ? parsed : 48000;
        int latency = int.TryParse(value3, out parsed) && parsed > 0 ? parsed : 100;
        this.mode = mode;
        Stop();
        queue = new BufferedWaveProvider(new WaveFormat(rate, 16, 1));
        queue.BufferDuration = TimeSpan.FromSeconds(60);
        // Only queued samples are returned, so the output writes no silence of its own.
        queue.ReadFully = false;
        player = new NullWaveOut(value1, latency);
        player.Init(queue);
        started = false;
    }

    /// <summary>
    /// Queues 16-bit little-endian mono samples at the output rate and starts playback if it is not
    /// running. While the queue is full it waits for room.
    /// </summary>
    internal void QueueSamples(byte[] samples)
    {
        if (queue == null)
        {
            throw new InvalidOperationException("AudioStream is not set up");
        }
        int count = samples.Length - samples.Length % 2;
        Play();
        while (queue.BufferLength - queue.BufferedBytes < count && queue.BufferedBytes > 0)
        {
            Thread.Sleep(10);
        }
        queue.AddSamples(samples, 0, count);
    }

    /// <summary>
    /// True while queued samples are still waiting to be played.
    /// </summary>
    internal bool HasQueuedSamples()
    {
        return queue != null && queue.BufferedBytes > 0;
    }

    /// <summary>
    /// Stops the output and drops what is still queued.
    /// </summary>
    internal void Stop()
    {
        if (player != null)
        {
            player.Stop();
        }
        if (queue != null)
        {
            queue.ClearBuffer();
        }
    }

    /// <summary>
    /// Flushes the queue to the output: starts playback if it has not started, so that what is
    /// queued plays out. Queued samples are kept.
    /// </summary>
    internal void Flush()
    {
        if (HasQueuedSamples())
        {
            Play();
        }
    }

    internal fo GetPlaybackState()
    {
        if (player == null)
        {
            return fo.Stopped;
        }
        switch (player.PlaybackState)
        {
            case PlaybackState.Playing:
                return HasQueuedSamples() ? fo.Playing : fo.Buffering;
            case PlaybackState.Paused:
                return fo.Paused;
            default:
                return started ? fo.Stopped : fo.Starting;
        }
    }

    internal int GetSampleRate()
    {
        return rate;
    }

    private void Play()
    {
        if (player != null && player.PlaybackState != PlaybackState.Playing)
        {
            player.Play();
            started = true;
        }
    }
}
