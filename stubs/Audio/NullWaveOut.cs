// Stand-in for the sound device, which these machines lack. It pulls the provider's samples in real
// time, on a background thread, at the format's byte rate (AverageBytesPerSecond), and discards
// them; when the environment variable LORBETIX_AUDIO_OUT names a file path, it appends them there
// as raw PCM instead. A read that returns nothing counts as silence on the line, not as the end of
// the stream: playback goes on until Stop.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using NAudio.Wave;

/// <summary>
/// An IWavePlayer that plays into nothing (or into the LORBETIX_AUDIO_OUT file). deviceName is
/// kept only to be seen; latency is the pull period in milliseconds.
/// </summary>
internal sealed class NullWaveOut : IWavePlayer
{
    private readonly int latency;
    private IWaveProvider provider;
    private Thread thread;
    private volatile PlaybackState state = PlaybackState.Stopped;

    internal NullWaveOut(string deviceName, int latency)
    {
        DeviceName = deviceName;
        this.latency = Math.Max(1, latency);
    }

    internal string DeviceName { get; private set; }

    public float Volume { get; set; } = 1.0f;

    public PlaybackState PlaybackState
    {
        get { return state; }
    }

    public WaveFormat OutputWaveFormat
    {
        get { return provider == null ? null : provider.WaveFormat; }
    }

    public event EventHandler<StoppedEventArgs> PlaybackStopped;

    public void Init(IWaveProvider waveProvider)
    {
        provider = waveProvider;
    }

    public void Play()
    {
        if (provider == null)
        {
            throw new InvalidOperationException("NullWaveOut must be initialised first");
        }
        if (state == PlaybackState.Stopped)
        {
            state = PlaybackState.Playing;
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }
        state = PlaybackState.Playing;
    }

    public void Pause()
    {
        if (state == PlaybackState.Playing)
        {
            state = PlaybackState.Paused;
        }
    }

    public void Stop()
    {
        if (state == PlaybackState.Stopped)
        {
            return;
        }
        state = PlaybackState.Stopped;
        if (thread != null && thread != Thread.CurrentThread)
        {
            thread.Join();
        }
        thread = null;
        PlaybackStopped?.Invoke(this, new StoppedEventArgs());
    }

    public void Dispose()
    {
        Stop();
    }

    private void Run()
    {
        WaveFormat format = provider.WaveFormat;
        string path = Environment.GetEnvironmentVariable("LORBETIX_AUDIO_OUT");
        Stream output = Stream.Null;
        byte[] buffer = new byte[format.AverageBytesPerSecond];
        Stopwatch clock = Stopwatch.StartNew();
        long played = 0;
        try
        {
            if (!string.IsNullOrEmpty(path))
            {
                output = new FileStream(path, FileMode.Append, FileAccess.Write);
            }
            while (state != PlaybackState.Stopped)
            {
                Thread.Sleep(Math.Max(1, latency / 2));
                if (state == PlaybackState.Paused)
                {
                    // The time spent paused is not owed afterwards.
                    played = (long)(clock.Elapsed.TotalSeconds * format.AverageBytesPerSecond);
                    continue;
                }
                long due = (long)(clock.Elapsed.TotalSeconds * format.AverageBytesPerSecond);
                int count = (int)Math.Min(buffer.Length, due - played);
                count -= count % format.BlockAlign;
                if (count <= 0)
                {
                    continue;
                }
                // The line's time passes whether or not samples were there to fill it.
                played += count;
                int read = provider.Read(buffer, 0, count);
                output.Write(buffer, 0, read);
                output.Flush();
            }
        }
        catch (Exception e)
        {
            // A failing provider or file ends playback, as a failing device would.
            state = PlaybackState.Stopped;
            PlaybackStopped?.Invoke(this, new StoppedEventArgs(e));
        }
        finally
        {
            output.Dispose();
        }
    }
}
