using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// CidModem.cs — caller ID (incoming number / name) pulled off a modem.
//
// Two sources feed the exact same ev:"callerId" JSON event (so the browser
// page doesn't need to know or care which one fired):
//
//   1. A traditional external modem: "AT+VCID=1\r" (or "#CID=1") once per
//      open, then parse the unsolicited CID lines the modem echoes whenever
//      the phone rings — see CidCallAggregator.
//   2. A WHOZZ/TAG CallInfo broadcast sent straight to a UDP port instead of
//      AT text — parsed by WhozzCallingParser.
//
// Auto mode finds modems through WMI (Win32_POTSModem -> AttachedTo -> COMn).
// WMI failures are retried once a minute, up to WmiGiveUpAfter times in a
// row, before discovery gives up. The UDP listener needs no modem discovery
// at all.

namespace rua_server {
  internal class CidModem {

    private static Thread worker = null;
    private static Thread whozzWorker = null;
    private static Action<string> broadcast = null;
    private static string spec = null;

    public const int DefaultWhozzUdpPort = 3520;

    // Ports with a running worker. Filled by EnsurePortWorker() and cleared
    // by the port worker when it ends, so a modem that is replugged later
    // can be picked up again.
    private static readonly object stateLock = new object();
    private static readonly HashSet<string> activePorts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    // Port spec parsing. Empty input -> empty list.
    // Splits on commas, trims, and drops empty and duplicate
    // (case-insensitive) entries, keeping the original order.
    public static List<string> ParsePortSpec(string raw) {
      List<string> list = new List<string>();
      if (string.IsNullOrEmpty(raw)) return list;
      HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      foreach (string part in raw.Split(',')) {
        string t = part.Trim();
        if (t.Length == 0) continue;
        // The first spelling of a duplicate is kept, along with its position.
        if (seen.Add(t)) list.Add(t);
      }
      return list;
    }

    // Start the background supervisor: resolves which COM ports hold
    // modems (auto) or uses the explicit spec, and runs a worker per port.
    // broadcastFn sends a JSON line to connected clients (e.g.
    // {"ev":"callerId","number":"5551234567",...}). whozzUdpPort > 0 also
    // arms the WHOZZ UDP listener (see RunWhozzUdpLoop); pass 0 to
    // disable it.
    public static void Start(string cidSpec, Action<string> broadcastFn, int whozzUdpPort = DefaultWhozzUdpPort) {
      // A null or empty spec means auto discovery.
      spec = string.IsNullOrEmpty(cidSpec) ? "auto" : cidSpec;
      if (string.Equals(spec, "off", StringComparison.OrdinalIgnoreCase)) {
        Log("disabled by --cid off");
        return;
      }
      broadcast = broadcastFn;
      Thread t = new Thread(WorkerLoop);
      t.IsBackground = true;
      t.Name = "cid-modem-supervisor";
      t.Start();
      worker = t;

      if (whozzUdpPort > 0) {
        int portCopy = whozzUdpPort;
        Thread udp = new Thread(() => RunWhozzUdpLoop(portCopy, broadcastFn));
        udp.IsBackground = true;
        udp.Name = "cid-whozz-udp";
        udp.Start();
        whozzWorker = udp;
      }
    }

    // The WHOZZ/TAG UDP feed is one complete text broadcast per datagram.
    // Public so it can be run with a shouldStop callback; Start() runs it on
    // a dedicated background thread and it never touches serial ports.
    public static void RunWhozzUdpLoop(int udpPort, Action<string> broadcastFn, Func<bool> shouldStop = null) {
      WhozzCallingDeduper dedupe = new WhozzCallingDeduper();
      int backoffSecs = 5;
      // With a null shouldStop the loop runs for the life of the process.
      while (shouldStop == null || !shouldStop()) {
        try {
          using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
            // ReuseAddress so a restart or another listener on the same
            // port doesn't trip WSAEADDRINUSE.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            sock.ReceiveTimeout = 500; // lets the loop check shouldStop
            sock.Bind(new IPEndPoint(IPAddress.Any, udpPort));
            // After a successful bind the backoff is reset, so a later failure starts again at 5s.
            backoffSecs = 5;
            Log(string.Format("whozz calling UDP listener armed on 0.0.0.0:{0}", udpPort));
            byte[] rx = new byte[1024];
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (shouldStop == null || !shouldStop()) {
              int got;
              try {
                got = sock.ReceiveFrom(rx, ref from);
              } catch (SocketException sex) when (sex.SocketErrorCode == SocketError.TimedOut) {
                continue;
              }
              if (got <= 0) continue;
              // ASCII decoding turns any byte above 0x7F into '?'.
              string packet = Encoding.ASCII.GetString(rx, 0, got);
              // The field is read once into a local, so setting OnRawUdpPacket to null from
              // another thread between the check and the call cannot throw.
              Action<string> spy = OnRawUdpPacket;
              // Exceptions from the diagnostic tap are swallowed so a faulty tap cannot tear down
              // the socket and force a rebind with backoff.
              if (spy != null) { try { spy(packet); } catch (Exception) {} }

              WhozzCallRecord rec;
              if (!WhozzCallingParser.Parse(packet, out rec)) continue;
              if (!dedupe.ShouldEmit(rec, DateTime.Now)) continue;
              Log(string.Format("incoming call ({0}): number=\"{1}\" name=\"{2}\" reason={3}",
                rec.Port, rec.Call.Number, rec.Call.Name, rec.Reason));
              string json = "{\"ev\":\"callerId\",\"number\":\"" + J(rec.Call.Number) + "\",\"name\":\"" + J(rec.Call.Name) +
                "\",\"date\":\"" + J(rec.Call.Date) + "\",\"time\":\"" + J(rec.Call.Time) + "\",\"rings\":" + rec.Call.Rings +
                ",\"reason\":\"" + rec.Reason + "\",\"port\":\"" + J(rec.Port) + "\"}";
              if (broadcastFn != null) broadcastFn(json);
            }
          }
        } catch (Exception ex) {
          // When a stop was requested, an exception raised during shutdown ends the loop without
          // logging or sleeping.
          if (shouldStop != null && shouldStop()) break;
          Log(string.Format("whozz udp listener on :{0} failed: {1}", udpPort, ex.Message));
          // The wait doubles after each failure, capped at 60s: 5, 10, 20, 40, 60, 60...
          Thread.Sleep(backoffSecs * 1000);
          backoffSecs = Math.Min(backoffSecs * 2, 60);
        }
      }
    }

    private static void Log(string msg) {
      Console.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] CID: " + msg);
    }

    // Makes a value safe to paste inside a JSON string literal.
    private static string J(string s) {
      if (s == null) return "";
      StringBuilder sb = new StringBuilder(s.Length);
      foreach (char c in s) {
        // The result can never hold a double quote, backslash, backtick or control character, and
        // the final Replace removes "${". That lets values sit inside the hand-built JSON literals
        // without closing them early. Example: a"b\c with a tab becomes a'b/c followed by a space.
        if (c == '"' || c == '`') sb.Append('\'');
        else if (c == '\\') sb.Append('/');
        else if (c < 32) sb.Append(' ');
        else sb.Append(c);
      }
      return sb.ToString().Replace("${", "S{");
    }

    private static void BroadcastState(string json) {
      Action<string> bc = broadcast;
      if (bc != null) bc(json);
    }

    private static void WorkerLoop() {
      // "off" already returned in Start, so any value other than "auto" is treated as a port list.
      bool explicitSpec = !string.Equals(spec, "auto", StringComparison.OrdinalIgnoreCase);

      if (explicitSpec) {
        List<string> ports = ParsePortSpec(spec);
        // The supervisor exits after spawning the explicit workers. Those workers never release
        // themselves, so no rediscovery is needed.
        foreach (string p in ports) EnsurePortWorker(p, true);
        return;
      }

      int wmiFailuresInARow = 0;
      while (true) {
        List<string> found = null;
        try {
          found = ResolvePorts();
          // The counter is reset only on success, so WmiGiveUpAfter counts consecutive failures.
          wmiFailuresInARow = 0;
        } catch (Exception ex) {
          wmiFailuresInARow++;
          Log(string.Format("WMI modem discovery failed ({0}/{1}): {2}", wmiFailuresInARow, WmiGiveUpAfter, ex.Message));
          if (wmiFailuresInARow >= WmiGiveUpAfter) {
            Log("WMI unavailable persistently, CID discovery gives up (use --cid COMn to force)");
            return;
          }
          Thread.Sleep(60000);
          continue;
        }

        HashSet<string> discoveredSet = new HashSet<string>(found, StringComparer.OrdinalIgnoreCase);
        lock (stateLock) {
          // Forget previously-logged adapters no longer present, so a
          // re-discovery after unplug/replug logs again.
          loggedPorts.RemoveWhere(p => !discoveredSet.Contains(p));
        }

        foreach (string p in found) EnsurePortWorker(p, false);

        bool anyActive;
        lock (stateLock) { anyActive = activePorts.Count > 0; }
        // Poll every 30s while any port worker is running, otherwise once a
        // minute, so a later-plugged modem shows up within about a minute.
        Thread.Sleep(anyActive ? 30000 : 60000);
      }
    }

    // Start a supervised port worker if this port is not already active.
    private static void EnsurePortWorker(string port, bool isExplicit) {
      lock (stateLock) {
        // The Add under the lock is the only gate against duplicates. If the supervisor and a
        // replug race on the same port, only one thread is started. The thread itself is created
        // outside the lock.
        if (!activePorts.Add(port)) return; // already running
      }
      Thread t = new Thread(() => PortWorkerLoop(port, isExplicit));
      t.IsBackground = true;
      t.Name = "cid-modem-" + port;
      t.Start();
    }

    // Reopen loop for one port. A WMI-discovered port's worker ends once the
    // port is no longer present, at which point the port is released from
    // activePorts so a later WMI discovery sweep can spawn a fresh worker
    // for it. An explicit spec never self-terminates (the port was named by
    // whoever started this app and may plug in/out at will).
    private static void PortWorkerLoop(string port, bool isExplicit) {
      int backoffSecs = 5;
      bool lastUp = false;
      try {
        while (true) {
          try {
            bool unsupported = RunPort(port, ref lastUp, isExplicit);
            backoffSecs = 5;
            if (unsupported) {
              // RunPort saw this WMI-discovered port disappear while
              // waiting after rejecting CID; release this worker and let
              // discovery decide whether anything needs watching.
              return;
            }
          } catch (Exception ex) {
            Log(string.Format("port {0} failed: {1}", port, ex.Message));
            // "down" is broadcast once per session that reached "up". The backoff then restarts at
            // 5s, so a modem that was working is retried quickly.
            if (lastUp) {
              lastUp = false;
              backoffSecs = 5;
              BroadcastState("{\"ev\":\"cidModem\",\"state\":\"down\",\"port\":\"" + J(port) + "\"}");
            }
            // If the device was yanked, don't keep trying to reopen a
            // port the OS no longer lists — only applies to WMI-discovered
            // ports; an explicit --cid port stays supervised regardless.
            if (!isExplicit && !IsSerialPortPresent(port)) {
              Log(string.Format("port {0} is no longer present; releasing worker", port));
              return;
            }
            Thread.Sleep(backoffSecs * 1000);
            backoffSecs = Math.Min(backoffSecs * 2, 60);

            // The sleep can last up to 60s, so presence is checked again before reopening.
            if (!isExplicit && !IsSerialPortPresent(port)) return;
          }
        }
      } finally {
        // Every exit path releases the port, so a later discovery sweep's EnsurePortWorker can
        // start a fresh worker for it.
        lock (stateLock) { activePorts.Remove(port); }
      }
    }

    private static bool IsSerialPortPresent(string port) {
      try {
        foreach (string p in SerialPort.GetPortNames()) {
          if (string.Equals(p, port, StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
      } catch (Exception) {
        return true; // can't tell -> assume present, keep supervising
      }
    }

    private static List<string> ResolvePorts() {
      if (!string.Equals(spec, "auto", StringComparison.OrdinalIgnoreCase)) {
        return ParsePortSpec(spec);
      }

      List<string> attachedTo = new List<string>();
      HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
        "SELECT Name, AttachedTo, Status FROM Win32_POTSModem")) {
        foreach (ManagementObject mo in searcher.Get()) {
          string att = mo["AttachedTo"] as string;
          string name = mo["Name"] as string;
          if (string.IsNullOrEmpty(att)) continue;
          if (!att.StartsWith("COM", StringComparison.OrdinalIgnoreCase)) continue;
          // Several WMI entries on the same COM port produce a single port.
          if (!seen.Add(att)) continue;
          // Log a discovery only once while the port stays present: the
          // poll loop runs every 30-60s and would otherwise repeat the
          // same line for as long as the modem stays plugged in.
          bool firstTime;
          lock (stateLock) { firstTime = loggedPorts.Add(att); }
          if (firstTime) Log(string.Format("modem found via WMI: \"{0}\" on {1}", name, att));
          attachedTo.Add(att);
        }
      }
      // Sorting makes workers start in the same order on every poll.
      attachedTo.Sort(StringComparer.OrdinalIgnoreCase);
      return attachedTo;
    }

    // Returns true only if the modem rejected CID and this WMI-discovered
    // port then disappeared while waiting; otherwise runs until an
    // exception ends the session.
    private static bool RunPort(string port, ref bool lastUp, bool isExplicit) {
      using (SerialPort sp = new SerialPort(port, 115200, Parity.None, 8, StopBits.One)) {
        sp.DtrEnable = true;
        sp.RtsEnable = true;
        // ReadLine splits on CRLF, and callers trim any stray CR or LF left behind.
        sp.NewLine = "\r\n";
        // The 1s timeout makes the read loop below tick about once a second, even on a silent
        // line, for agg.Tick and the probe checks.
        sp.ReadTimeout = 1000;
        sp.WriteTimeout = 3000;
        sp.Open();
        Log(string.Format("opened {0}, initializing", port));

        // A port that does not answer ATZ with OK fails the session and goes through the worker's
        // backoff and presence check.
        if (SendAt(sp, "ATZ", 4000) != "OK") throw new Exception("no OK for ATZ (not a responsive modem?)");
        // The result is ignored. With echo off, the bare "AT" probe written later is not read back
        // as a line and handed to the aggregator.
        SendAt(sp, "ATE0", 2000);

        string cidCmd = "+VCID";
        if (SendAt(sp, "AT+VCID=1", 2000) != "OK") {
          if (SendAt(sp, "AT#CID=1", 2000) == "OK") {
            cidCmd = "#CID";
          } else {
            Log(string.Format("modem on {0} rejected both AT+VCID=1 and AT#CID=1 — no caller ID support", port));
            BroadcastState("{\"ev\":\"cidModem\",\"state\":\"unsupported\",\"port\":\"" + J(port) + "\"}");
            // This waits 120 steps of 5s (600s in all) and then throws. PortWorkerLoop then backs
            // off, reopens the port and tries both CID commands again.
            for (int i = 0; i < 600000; i += 5000) {
              Thread.Sleep(5000);
              // An auto-discovered modem that was unplugged while idling
              // here shouldn't sit out the full 600s wait; drop out so the
              // caller can free this port and let WMI rediscovery spawn a
              // fresh worker on a later poll instead. Explicit --cid ports
              // never check.
              if (!isExplicit && !IsSerialPortPresent(port)) {
                return true;
              }
            }
            throw new Exception("CID unsupported, retrying");
          }
        }
        Log(string.Format("CID armed on {0} via AT{1}=1", port, cidCmd));
        lastUp = true;
        BroadcastState("{\"ev\":\"cidModem\",\"state\":\"up\",\"port\":\"" + J(port) + "\",\"cidCmd\":\"" + cidCmd + "\"}");

        CidCallAggregator agg = new CidCallAggregator();
        agg.OnCall = (call, reason) => {
          Log(string.Format("incoming call on {0}: number=\"{1}\" name=\"{2}\" rings={3} reason={4}",
            port, call.Number, call.Name, call.Rings, reason));
          string json = "{\"ev\":\"callerId\",\"number\":\"" + J(call.Number) + "\",\"name\":\"" + J(call.Name) +
            "\",\"date\":\"" + J(call.Date) + "\",\"time\":\"" + J(call.Time) + "\",\"rings\":" + call.Rings +
            ",\"reason\":\"" + reason + "\",\"port\":\"" + J(port) + "\"}";
          BroadcastState(json);
        };

        DateTime lastActivity = DateTime.Now;
        bool probePending = false;
        DateTime probeSentAt = DateTime.MinValue;
        while (true) {
          string line = null;
          try {
            line = sp.ReadLine();
          } catch (TimeoutException) {
            // no data this second — fall through to silence/probe logic below
          }
          DateTime now = DateTime.Now;
          if (line != null) {
            line = line.Trim();
            if (line.Length > 0) {
              Action<string> spy = OnRawLine;
              if (spy != null) { try { spy(line); } catch (Exception) {} }
              // Any non-empty line counts as activity and restarts the 60s silence timer.
              lastActivity = now;
              // OK only answers the probe and never reaches the aggregator.
              if (line == "OK") {
                probePending = false;
              } else {
                agg.HandleLine(line, now);
              }
            }
          }
          // Tick runs on every iteration, including read timeouts, so time-based call handling in
          // the aggregator keeps advancing without input.
          agg.Tick(now);

          // After 60s of silence an AT probe goes out. If no OK arrives within 8 more seconds, the
          // session ends with an exception and the worker broadcasts "down".
          if (probePending) {
            if ((now - probeSentAt).TotalSeconds > 8) {
              throw new Exception("modem stopped answering AT probe");
            }
          } else if ((now - lastActivity).TotalSeconds > 60) {
            sp.Write("AT\r");
            probePending = true;
            probeSentAt = now;
            lastActivity = now; // don't re-probe every loop iteration
          }
        }
      }
    }

    private static string SendAt(SerialPort sp, string cmd, int timeoutMs) {
      // Stale unsolicited lines are dropped first, so an earlier OK cannot be taken as this
      // command's reply.
      sp.DiscardInBuffer();
      sp.Write(cmd + "\r");
      DateTime until = DateTime.Now.AddMilliseconds(timeoutMs);
      // Lines other than OK or ERROR, such as echoes, are skipped. The 1s ReadTimeout can push the
      // real wait up to about a second past timeoutMs, and null means no verdict.
      while (DateTime.Now < until) {
        string line;
        try {
          line = sp.ReadLine();
        } catch (TimeoutException) {
          continue;
        }
        line = line.Trim();
        if (line == "OK") return "OK";
        if (line == "ERROR") return "ERROR";
      }
      return null;
    }

    // Optional diagnostic taps, null unless set by a caller (each
    // invocation checks for null before calling). OnRawLine receives every
    // non-empty line read from the modem, and OnRawUdpPacket receives every
    // raw WHOZZ/TAG UDP datagram the listener picks up, before dedupe/parse.
    public static Action<string> OnRawLine = null;
    public static Action<string> OnRawUdpPacket = null;

    // How many consecutive 60s-apart WMI failures before giving up for the
    // rest of the process lifetime (~10 minutes total).
    private const int WmiGiveUpAfter = 10;

    // Ports whose WMI discovery has already been logged; entries are
    // dropped once a port is no longer discovered.
    private static readonly HashSet<string> loggedPorts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
  }
}
