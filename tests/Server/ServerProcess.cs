using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests.Server
{
    // The port is fixed at 15678 by the program, so its tests never run in parallel.
    [CollectionDefinition("rua_server")]
    public class ServerCollection { }

    /// <summary>
    /// One rua_server.exe process under mono, run from a temp copy of its build folder (so the daily
    /// log is its own), with a temp USB device folder holding the plugged-in reader.
    /// </summary>
    public class ServerProcess : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "rua_server_test_" + Guid.NewGuid().ToString("N"));
        public readonly string UsbDir;
        public readonly DateTime StartedAt = DateTime.Now;
        private readonly Process process;

        public ServerProcess()
        {
            UsbDir = Path.Combine(Dir, "usb");
            Directory.CreateDirectory(UsbDir);
            // The program and its assemblies only: no log of an earlier run from that folder.
            foreach (string file in Directory.GetFiles(BuildDir()))
            {
                if (file.EndsWith(".exe") || file.EndsWith(".dll") || file.EndsWith(".config")) File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            }
            PlugReader();
            ProcessStartInfo psi = new ProcessStartInfo("mono", "rua_server.exe --cid off")
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["RUA_USB_DEVICES"] = UsbDir;
            // The simulated customer presents the card after 2 s, so a cpm can be cancelled or orphaned while it waits.
            psi.EnvironmentVariables["RUANATIVE_CARD_DELAY_MS"] = "2000";
            process = Process.Start(psi);
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Up once the listener accepts and the first open has answered (the log shows it).
            WaitFor(() => Log().Contains("reader callback OnUsbConnectedCB"), 20000, "server start");
        }

        // The build output of rua_server for the same configuration as the tests.
        private static string BuildDir()
        {
            DirectoryInfo bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            DirectoryInfo root = bin;
            while (!File.Exists(Path.Combine(root.FullName, "Program.slnx"))) root = root.Parent;
            return Path.Combine(root.FullName, "rua_server", "bin", bin.Parent.Name, bin.Name);
        }

        public void PlugReader()
        {
            string dev = Path.Combine(UsbDir, "1-1");
            Directory.CreateDirectory(dev);
            File.WriteAllText(Path.Combine(dev, "idVendor"), "26f1\n");
            File.WriteAllText(Path.Combine(dev, "idProduct"), "56b0\n");
        }

        public void UnplugReader()
        {
            Directory.Delete(Path.Combine(UsbDir, "1-1"), true);
        }

        public string LogPath
        {
            get { return Path.Combine(Dir, "rua_server_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"); }
        }

        public string Log(string name = null)
        {
            string path = name == null ? LogPath : Path.Combine(Dir, name);
            if (!File.Exists(path)) return "";
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader r = new StreamReader(fs)) return r.ReadToEnd();
        }

        public static void WaitFor(Func<bool> condition, int timeoutMs, string what)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("waited for " + what);
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(5000); } catch (Exception) { }
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// A TCP client of the server on 127.0.0.1:15678. A background thread queues the lines it reads.
    /// </summary>
    public class ServerClient : IDisposable
    {
        private readonly TcpClient tcp;
        private readonly StreamWriter writer;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public ServerClient()
        {
            tcp = new TcpClient("127.0.0.1", 15678);
            NetworkStream stream = tcp.GetStream();
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Replies end in \r\r\n, which leaves blank lines.
                        if (line.Trim().Length > 0) lines.Add(line.Trim());
                    }
                }
                catch (Exception) { }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
        }

        public void Send(string line)
        {
            writer.WriteLine(line);
        }

        /// <summary>
        /// The next line, or null when none comes within timeoutMs or the server closed the connection.
        /// </summary>
        public string ReadLine(int timeoutMs = 10000)
        {
            string line;
            try { return lines.TryTake(out line, timeoutMs) ? line : null; }
            catch (InvalidOperationException) { return null; }
        }

        /// <summary>
        /// Skips lines until one contains text and returns it.
        /// </summary>
        public string ReadUntil(string text, int timeoutMs = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            string line;
            while ((line = ReadLine((int)Math.Max(1, timeoutMs - sw.ElapsedMilliseconds))) != null)
            {
                if (line.Contains(text)) return line;
            }
            throw new TimeoutException("no line with " + text);
        }

        public void Dispose()
        {
            tcp.Close();
        }
    }
}
