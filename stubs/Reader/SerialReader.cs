// Runs a LegacyReader on one end of a serial line, such as the device end of a socat
// pseudo-terminal pair: the host's bytes go to the reader, its replies go back on the line.
using System;
using System.IO;
using System.Threading;

namespace SimulatedReaders
{
    public sealed class SerialReader : IDisposable
    {
        private readonly FileStream line;

        public SerialReader(string path)
        {
            line = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            LegacyReader reader = new LegacyReader(bytes =>
            {
                lock (line)
                {
                    line.Write(bytes, 0, bytes.Length);
                    line.Flush();
                }
            });
            new Thread(() =>
            {
                byte[] buffer = new byte[512];
                try
                {
                    int n;
                    while ((n = line.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        byte[] bytes = new byte[n];
                        Array.Copy(buffer, bytes, n);
                        reader.Receive(bytes);
                    }
                }
                catch (Exception)
                {
                    // The line closed.
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            line.Dispose();
        }
    }
}
