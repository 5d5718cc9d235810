using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests.Cid
{
    // Caller ID and the command-line options, through the real rua_server process under Mono, with
    // the fake modem (stubs/Modem) on pseudo-terminals made by socat.
    [Collection("rua_server")]
    public class CidServerTests : IDisposable
    {
        /// <summary>
        /// The test output directory; its last two folders pick the matching rua_server build
        /// folder.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly string dir = Path.Combine(Path.GetTempPath(), "cid-" + Guid.NewGuid().ToString("N"));
        readonly string Exe;
        readonly List<Proc> procs = new List<Proc>();

        // The server runs from a copy of 003's build output (the tests' configuration), so its log is its own.
        public CidServerTests()
        {
            Directory.CreateDirectory(dir);
            var bin = new DirectoryInfo(Bin.TrimEnd('/'));
            // Every file is copied so the server runs from dir: its log lands beside the exe and
            // relative names such as COM7 resolve there.
            foreach (string file in Directory.GetFiles(Path.Combine(Repo, "rua_server", "bin", bin.Parent.Name, bin.Name)))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            Exe = Path.Combine(dir, "rua_server.exe");
        }

        public void Dispose()
        {
            // Reverse start order stops the server before the modem and socat it depends on.
            for (int i = procs.Count - 1; i >= 0; i--) procs[i].Kill();
            // Deletion can fail while a killed process still holds a file; the leftover directory
            // is ignored.
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }

        // A started process whose output lines are collected.
        class Proc
        {
            public Process P;
            readonly List<string> lines = new List<string>();

            public Proc(string file, string args, string cwd, bool preload, params (string, string)[] env)
            {
                var psi = new ProcessStartInfo(file, args)
                {
                    UseShellExecute = false, WorkingDirectory = cwd,
                    RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
                };
                // Only the server gets ptyshim.so preloaded; socat and the fake modem run without
                // it.
                if (preload) psi.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Bin, "ptyshim.so");
                foreach (var (k, v) in env) psi.EnvironmentVariables[k] = v;
                P = Process.Start(psi);
                // Own threads, not the thread pool's: many blocked pool readers make Mono add threads slowly.
                Pump(P.StandardOutput, lines);
                Pump(P.StandardError, lines);
            }

            public string WaitFor(string text, int ms = 10000)
            {
                // On timeout the last five output lines are added to the message.
                try { return Until(() => { lock (lines) return lines.FirstOrDefault(l => l.Contains(text)); }, ms, "output: " + text); }
                catch (Exception e) { lock (lines) throw new Exception(e.Message + "; got: " + string.Join("\n", lines.Skip(lines.Count - 5))); }
            }

            public void Kill()
            {
                // The process can exit between the HasExited check and Kill, so errors are
                // swallowed.
                try { if (!P.HasExited) { P.Kill(); P.WaitForExit(5000); } } catch (Exception) { }
            }
        }

        static void Pump(TextReader reader, List<string> lines)
        {
            new Thread(() =>
            {
                // The loop ends when the stream closes; read errors after a kill or Close are
                // swallowed, and the thread is a background thread so it cannot keep the test host
                // alive.
                try { for (string l; (l = reader.ReadLine()) != null;) lock (lines) lines.Add(l); } catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Polls every 50 ms; null means not yet, so yes/no conditions return "" when met.
        /// </summary>
        static T Until<T>(Func<T> get, int ms, string what) where T : class
        {
            var until = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < until)
            {
                T got = get();
                if (got != null) return got;
                Thread.Sleep(50);
            }
            throw new Exception("timed out waiting for " + what);
        }

        Proc Start(string file, string args, bool preload = false, params (string, string)[] env)
        {
            var p = new Proc(file, args, dir, preload, env);
            procs.Add(p);
            return p;
        }

        // rua_server under Mono, started and listening.
        Proc Server(string args, params (string, string)[] env)
        {
            // No modem for the WMI stand-in unless a test names one, and no USB devices.
            var server = Start("mono", "\"" + Exe + "\" " + args, true, new[] { ("RUA_POTS_MODEMS", ""), ("RUA_USB_DEVICES", dir) }.Concat(env).ToArray());
            // Every server and client uses the fixed port 15678, which is why the class shares the
            // rua_server collection and does not run in parallel with it.
            server.WaitFor("RUA_Server started on port 15678");
            return server;
        }

        // A socat pty pair: the server opens PATH, the fake modem PATH.dev.
        Proc Modem(string path, bool refuseCid = false)
        {
            Start("socat", $"pty,raw,echo=0,link={path} pty,raw,echo=0,link={path}.dev");
            // socat creates the links after it starts, so both must exist before the modem or
            // server opens them.
            Until(() => File.Exists(path + ".dev") && File.Exists(path) ? "" : null, 5000, "socat pty pair");
            // The system python starts at once; a python3 shim on PATH (pyenv) can take seconds.
            var modem = Start(File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3", $"\"{Path.Combine(Repo, "stubs", "Modem", "fake_modem.py")}\" {path}.dev" + (refuseCid ? " --refuse-cid" : ""));
            // The modem must be listening before the server probes it.
            modem.WaitFor("fake modem: on");
            return modem;
        }

        static string Repo
        {
            get
            {
                string d = Bin;
                while (!File.Exists(Path.Combine(d, "Program.slnx"))) d = Path.GetDirectoryName(d.TrimEnd('/'));
                return d;
            }
        }

        // A TCP client on the server's port, collecting its lines; an unknown command's answer shows
        // that the server has registered it for status events.
        class Client : IDisposable
        {
            readonly TcpClient tcp = new TcpClient();
            readonly List<string> lines = new List<string>();

            public Client()
            {
                tcp.Connect("127.0.0.1", 15678);
                Pump(new StreamReader(tcp.GetStream(), Encoding.UTF8), lines);
                Send("hello");
                WaitFor("ERROR: Unknown command");
            }

            public string WaitFor(string text, int ms = 10000)
            {
                return Until(() => { lock (lines) return lines.FirstOrDefault(l => l.Contains(text)); }, ms, "client line: " + text);
            }

            public void Send(string line)
            {
                // Commands go out as ASCII, one per line.
                byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
                tcp.GetStream().Write(bytes, 0, bytes.Length);
            }

            public int Count(string text)
            {
                lock (lines) return lines.Count(l => l.Contains(text));
            }

            public void Dispose() { tcp.Close(); }
        }

        static void Send(Proc modem, string request)
        {
            modem.P.StandardInput.WriteLine(request);
            modem.P.StandardInput.Flush();
        }

        [Fact]
        public void ExplicitPortsReportCallsPrivateCallsAndRefusal()
        {
            string a = Path.Combine(dir, "modemA"), b = Path.Combine(dir, "modemB");
            var modemA = Modem(a);
            Modem(b, refuseCid: true);
            var server = Server($"--cid {a},{b}");
            // Modem B refuses caller ID, so it is reported as unsupported and gets no cidCmd.
            server.WaitFor("{\"ev\":\"cidModem\",\"state\":\"up\",\"port\":\"" + a + "\",\"cidCmd\":\"+VCID\"}");
            server.WaitFor("{\"ev\":\"cidModem\",\"state\":\"unsupported\",\"port\":\"" + b + "\"}");
            using (var client = new Client())
            {
                Send(modemA, "call 7705551234 JOHN SMITH");
                // The date is the local MMdd; the time is only checked to be four digits.
                string date = DateTime.Now.ToString("MMdd");
                Assert.Matches("^status\\{\"ev\":\"callerId\",\"number\":\"7705551234\",\"name\":\"JOHN SMITH\",\"date\":\"" + date +
                    "\",\"time\":\"\\d{4}\",\"rings\":1,\"reason\":\"ok\",\"port\":\"" + a + "\"\\}$", client.WaitFor("7705551234"));
                Send(modemA, "private");
                Assert.Contains("\"number\":\"\",\"name\":\"\"", client.WaitFor("\"reason\":\"private\""));
            }
        }

        [Fact]
        public void AutoModeFindsTheModemThroughWmi()
        {
            var modem = Modem(Path.Combine(dir, "modem"));
            // The WMI stand-in reports COM7; Mono opens that name in the working directory.
            File.Delete(Path.Combine(dir, "COM7"));
            // ln -s fails if the link exists; File.Delete does not throw when the file is absent.
            Symlink(Path.Combine(dir, "modem"), Path.Combine(dir, "COM7"));
            var server = Server("", ("RUA_POTS_MODEMS", "COM7=Fake Modem"));
            server.WaitFor("modem found via WMI: \"Fake Modem\" on COM7");
            server.WaitFor("CID armed on COM7");
            using (var client = new Client())
            {
                Send(modem, "call 6265550100 AUTO CALLER");
                Assert.Contains("\"name\":\"AUTO CALLER\"", client.WaitFor("\"port\":\"COM7\""));
            }
        }

        static void Symlink(string target, string link)
        {
            // Waits so the link exists before the server looks for COM7.
            var p = Process.Start(new ProcessStartInfo("ln", $"-s \"{target}\" \"{link}\"") { UseShellExecute = false });
            p.WaitForExit();
        }

        static void Udp(string datagram)
        {
            using (var udp = new UdpClient())
            {
                byte[] bytes = Encoding.ASCII.GetBytes(datagram);
                udp.Send(bytes, bytes.Length, "127.0.0.1", 3520);
            }
        }

        [Fact]
        public void WhozzDatagramsAreReportedOnceAndOutboundCallsIgnored()
        {
            var server = Server("");
            server.WaitFor("whozz calling UDP listener armed on 0.0.0.0:3520");
            using (var client = new Client())
            {
                string call = "^^<U>000001<S>000001$01 I S 0000 G A0 12/13 01:05 PM 770-263-7111   O\"BRIEN \\ ${X}\r\n";
                Udp(call);
                Assert.Equal("status{\"ev\":\"callerId\",\"number\":\"7702637111\",\"name\":\"O'BRIEN / S{X}\",\"date\":\"1213\",\"time\":\"1305\",\"rings\":1,\"reason\":\"ok\",\"port\":\"whozz:line1\"}",
                    client.WaitFor("7702637111"));
                // An identical datagram must be deduplicated.
                Udp(call);
                // An O (outbound) record must not be reported.
                Udp("^^<U>000001<S>000001$01 O S 0000 G A0 12/13 01:06 PM 404-555-0199   OUTGOING\r\n");
                Udp("^^<U>000001<S>000001$02 I S 0000 G A0 12/13 01:07 PM 404-555-0100   MARKER\r\n");
                client.WaitFor("4045550100");
                Assert.Equal(1, client.Count("7702637111"));
                Assert.Equal(0, client.Count("4045550199"));
            }
        }

        [Fact]
        public void CidOffStartsNeitherModemNorUdpListener()
        {
            var server = Server("--cid off");
            server.WaitFor("CID: disabled by --cid off");
            using (var client = new Client())
            {
                Udp("^^<U>000001<S>000001$01 I S 0000 G A0 12/13 01:05 PM 770-263-7112   OFF\r\n");
                // No event is expected, so there is nothing to wait for but a fixed second.
                Thread.Sleep(1000);
                Assert.Equal(0, client.Count("callerId"));
            }
        }

        [Fact]
        public void SelftestPrintsAllPassAndExitsZero()
        {
            var selftest = Start("mono", "\"" + Exe + "\" --cid selftest");
            selftest.WaitFor("CID selftest: ALL PASS", 30000);
            Assert.True(selftest.P.WaitForExit(10000));
            Assert.Equal(0, selftest.P.ExitCode);
        }

        // The local address of the server's listening socket, from /proc/net/tcp ("0100007F" is 127.0.0.1).
        static string ListenAddress()
        {
            // Field 1 is the local address as hex IP:port (3D3E is 15678), and field 3 state 0A is
            // a listening socket. 00000000 is 0.0.0.0.
            return File.ReadAllLines("/proc/net/tcp").Skip(1).Select(l => l.Trim().Split(' ')).Where(f => f[1].EndsWith(":3D3E") && f[3] == "0A").Select(f => f[1].Split(':')[0]).FirstOrDefault();
        }

        [Fact]
        public void AnyIpListensOnEveryAddressAndTheDefaultOnLoopbackOnly()
        {
            var server = Server("--cid off");
            Assert.Equal("0100007F", ListenAddress());
            // The first server must go so the second can bind the same port.
            server.Kill();
            Server("--cid off --anyip");
            Assert.Equal("00000000", ListenAddress());
        }

        [Fact]
        public void TheMirrorPortReceivesTheConsoleLines()
        {
            string mirror = Path.Combine(dir, "mirror");
            // -u copies one way only, from the pty to stdout, so tty's lines are exactly what the
            // server wrote to the mirror port.
            var tty = Start("socat", $"-u pty,raw,echo=0,link={mirror} STDOUT");
            Until(() => File.Exists(mirror) ? "" : null, 5000, "socat pty");
            Server($"{mirror} --cid off");
            tty.WaitFor("RUA_Server started on port 15678");
        }

        [Fact]
        public void NoConsoleLeavesARunningServerThatAnswersAClient()
        {
            // Only the launcher is tracked in procs; the server it relaunches is found and killed
            // through /proc below.
            var parent = Start("mono", "\"" + Exe + "\" --noconsole --cid off", false, ("RUA_USB_DEVICES", dir));
            Assert.True(parent.P.WaitForExit(10000));
            Assert.Equal(0, parent.P.ExitCode);
            try
            {
                // Connecting throws SocketException until the relaunched server listens, for up to
                // 15 s.
                Until(() => { try { return new Client(); } catch (SocketException) { return null; } }, 15000, "relaunched server").Dispose();
                // The client was answered by this test's server: its log, beside the exe, has it.
                Assert.Contains("Received: hello", File.ReadAllText(Directory.GetFiles(dir, "rua_server_*.log").Single()));
            }
            finally
            {
                // The relaunched server is this test's: the only process running this copy of rua_server.exe.
                foreach (string d in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
                {
                    string cmd;
                    try { cmd = File.ReadAllText(Path.Combine(d, "cmdline")); } catch (Exception) { continue; }
                    // Matching the copied exe path limits this to this test's copy; the
                    // --noconsole check skips the launcher's command line.
                    if (cmd.Contains(Exe) && !cmd.Contains("--noconsole")) { try { Process.GetProcessById(int.Parse(Path.GetFileName(d))).Kill(); } catch (Exception) { } }
                }
            }
        }
    }
}
