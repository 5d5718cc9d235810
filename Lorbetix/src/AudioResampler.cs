using System;
using System.IO;

using NAudio.Wave;
using NAudio.Wave.SampleProviders;

/// <summary>
/// Turns 16-bit little-endian PCM at any rate into 16-bit little-endian mono PCM at the output
/// rate, with silence before and after. A padding unit is one millisecond of output samples.
/// </summary>
internal static class AudioResampler
{
    private static int outputRate = 48000;

    /// <summary>
    /// Sets the output rate used by every later call.
    /// </summary>
    internal static void SetOutputRate(int rate)
    {
        outputRate = rate;
    }

    /// <summary>
    /// Stereo input is mixed down to mono. The output is always mono, so channels (AudioConfig.ChannelCount,
    /// 1) does not change it.
    /// </summary>
    internal static byte[] Resample(byte[] input, double inputRate, bool stereo, int leading, int trailing, int channels)
    {
        int rate = outputRate;
        int inRate = (int)Math.Round(inputRate);
        int blockAlign = stereo ? 4 : 2;
        int length = input.Length - input.Length % blockAlign;
        int unit = rate / 1000 * 2;
        MemoryStream output = new MemoryStream();
        output.Write(new byte[Math.Max(0, leading) * unit], 0, Math.Max(0, leading) * unit);
        if (inRate == rate && !stereo)
        {
            output.Write(input, 0, length);
        }
        else
        {
            RawSourceWaveStream source = new RawSourceWaveStream(input, 0, length, new WaveFormat(inRate, 16, stereo ? 2 : 1));
            ISampleProvider samples = source.ToSampleProvider();
            if (stereo)
            {
                samples = new StereoToMonoSampleProvider(samples);
            }
            if (inRate != rate)
            {
                samples = new WdlResamplingSampleProvider(samples, rate);
            }
            SampleToWaveProvider16 pcm = new SampleToWaveProvider16(samples);
            byte[] chunk = new byte[8192];
            int read;
            while ((read = pcm.Read(chunk, 0, chunk.Length)) > 0)
            {
                output.Write(chunk, 0, read);
            }
        }
        output.Write(new byte[Math.Max(0, trailing) * unit], 0, Math.Max(0, trailing) * unit);
        return output.ToArray();
    }
}
