/*
 * Drains a shared MemoryStream on a background thread. EnableDiagnostics sets the running flag and
 * starts a loop that, every 100 ms, copies any buffered bytes, empties the stream and hands the
 * copy to the AudioSink. DisableDiagnostics clears the flag so the loop exits at its next check,
 * and it returns 0.
 */
using System;
using System.Linq;
using System.IO;
namespace Lorbetix.BBDevice.ClassicDesktop
{
    //When diagnostics are enabled, a background thread polls the buffer for log data
    //Whenever there's data, it is passed on to the audio sink
    internal sealed class DiagnosticsLogger : MessageHandlerBase
    {
        private AudioSink sink;
        private AudioHost host;
        System.IO.MemoryStream buffer;
        private System.Boolean running;
        internal DiagnosticsLogger(AudioHost audioHost, AudioSink audioSink, System.IO.MemoryStream stream)
        {   
            host = audioHost;
            sink = audioSink;
            buffer = stream;
            running = false;
        }

        private void SetLogPath(String path)
        {
        }
        internal override void EnableDiagnostics()
        {
            running = true;
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(WriteToFile));
            t.Start();
        }
        internal override int DisableDiagnostics()
        {
            running = false;
            return 0;
        }
        private void WriteToFile()
        {
            while (running == true)
            {
                try
                {
                    if (buffer.Length > 0)
                    {
                        lock (this)
                        {
                            // Copying and then SetLength(0) under the lock means bytes already
                            // handed to the sink are not delivered again on the next pass.
                            byte[] buf = buffer.ToArray();
                            buffer.SetLength(0);
                            sink.OnMessageReceived(buf);
                        }
                    }
                }
                catch (Exception)
                {

                }
                // Polling interval; data written to the buffer waits up to about 100 ms before it
                // reaches the sink.
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
