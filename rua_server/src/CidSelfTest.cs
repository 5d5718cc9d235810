/*
 * Runs a console self-test of the caller-ID handling and returns 0 when every check passes, 1
 * otherwise. A simulated clock drives one CidCallAggregator through scripted modem lines and
 * ticks, and each scenario compares the OnCall events collected since the previous scenario
 * against one expected string. Pure checks then cover the port-spec parser, two isolated
 * aggregators, and the Whozz packet parser and deduper. A last stage runs a real loopback UDP
 * receiver on a background thread, which shares a locked payload list with the test thread and is
 * stopped through a volatile flag.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace rua_server {

internal static class CidSelfTest
{
    /// <summary>
    /// Each failed check adds one to failures and prints the expected and actual text, and the exit
    /// code comes only from this final count.
    /// </summary>
    public static int Run()
    {
        int failures = 0;
        // One string per emitted call, formatted reason:number:name:rings, so an expectation of ""
        // means nothing was emitted.
        var events = new List<string>();
        var agg = new CidCallAggregator();
        agg.OnCall = (c, reason) => events.Add(
            $"{reason}:{c.Number}:{c.Name}:rings={c.Rings}");

        // Simulated clock that is never reset, so later scenarios carry on from earlier timing.
        DateTime t = new DateTime(2026, 8, 3, 12, 0, 0);
        Action<double, string> feed = (dtSec, line) => { t = t.AddSeconds(dtSec); agg.HandleLine(line, t); };
        Action<double> tick = (dtSec) => { t = t.AddSeconds(dtSec); agg.Tick(t); };
        // Compares everything emitted since the last expect, joined with " | ", then clears the
        // list so each scenario only sees its own calls.
        Action<string, string> expect = (what, expect_) =>
        {
            string got = string.Join(" | ", events);
            if (got != expect_) { failures++; Console.WriteLine($"FAIL {what}\n  expect: {expect_}\n  got:    {got}"); }
            else Console.WriteLine($"ok   {what}");
            events.Clear();
        };

        // 1. Standard call: RING, DATE, TIME, NMBR, NAME, then a second ring.
        feed(0, "RING");
        feed(1, "DATE = 0803");
        feed(0, "TIME = 1423");
        feed(0, "NMBR = 6265551234");
        feed(0, "NAME = WIRELESS CALLER");
        // This RING comes 6 s after the first with all metadata already present, yet the call is
        // still expected with rings=1.
        feed(5, "RING");
        // No further lines arrive, so this 13 s tick is what must make the aggregator emit the
        // pending call.
        tick(13);
        expect("standard call (NMBR before NAME) emits once with name",
            "ok:6265551234:WIRELESS CALLER:rings=1");

        // 2. Fast redial of the same number is suppressed.
        feed(1, "RING");
        feed(1, "NMBR = 6265551234");
        // This NMBR is 20 s after the first call's NMBR, and the expected output is empty even
        // after two ticks.
        tick(3); tick(10);
        expect("fast redial deduped", "");

        // 3. Redial later emits again.
        feed(30, "RING");
        // This NMBR comes 44 s after the suppressed one, and the call is expected to emit with an
        // empty name.
        feed(1, "NMBR = 6265551234");
        tick(3); tick(10);
        expect("redial after window emits", "ok:6265551234::rings=1");

        // 4. Private call: NMBR says P.
        feed(5, "RING");
        // A bare P is expected to give reason private with empty number and name.
        feed(1, "NMBR = P");
        tick(3); tick(10);
        expect("private call", "private:::rings=1");

        // 5. Call with no metadata: two RINGs only.
        feed(5, "RING");
        // Two RINGs 6 s apart with no metadata are expected to count as rings=2 under reason
        // no_cid.
        feed(6, "RING");
        tick(13);
        expect("ring without CID", "no_cid:::rings=2");

        // 6. Name field shows up before NMBR (compact format).
        feed(5, "RING");
        // No spaces around '=' here, so both separator styles must be accepted.
        feed(1, "NAME=PIZZA SHOP");
        feed(0, "NMBR=8185550000");
        tick(13);
        expect("compact format, NAME first",
            "ok:8185550000:PIZZA SHOP:rings=1");

        // 7. A second RING emits the call without a name.
        feed(5, "RING");
        feed(1, "NMBR = 7145559999");
        feed(5, "RING");
        tick(13);
        expect("second RING forces emit without name", "ok:7145559999::rings=1");

        // 8. Two different calls back to back must not share metadata.
        feed(5, "RING");
        feed(1, "NMBR = 3105551111");
        tick(3); tick(10);
        // The first call was already flushed by the ticks above, and this one uses a different
        // number.
        feed(1, "RING");
        feed(1, "NMBR = 3105552222");
        tick(3); tick(10);
        expect("two distinct calls back to back",
            "ok:3105551111::rings=1 | ok:3105552222::rings=1");

        // 9. No RING at all: NMBR alone starts a call, emitted via Tick.
        feed(30, "NMBR = 2135550001");
        tick(3);  tick(11);
        feed(30, "NMBR = 2135550002");
        tick(3);  tick(11);
        feed(30, "NMBR = 2135550003");
        tick(3);  tick(11);
        expect("no-RING mode: three calls all emit",
            "ok:2135550001::rings=0 | ok:2135550002::rings=0 | ok:2135550003::rings=0");

        // 10. Non-numeric NMBR is reported as unavailable, distinct from private.
        feed(30, "RING");
        // A non-numeric NMBR must give reason unavailable, not private.
        feed(1, "NMBR = ANONYMOUS");
        tick(3); tick(11);
        expect("non-numeric NMBR becomes unavailable",
            "unavailable:::rings=1");

        // 11. Two calls inside a burst of RINGs, each with its own metadata.
        feed(30, "RING");
        feed(1, "DATE = 0803");
        feed(0, "TIME = 2108");
        // Expected output shows an empty name for this call, so "O" is not kept as a name.
        feed(0, "NAME = O");
        feed(0, "NMBR = 2135551234");
        feed(5, "RING");
        // This third RING opens the second call, whose metadata follows; that call is still
        // expected with rings=0 while the first keeps rings=1.
        feed(5, "RING");
        feed(1, "DATE = 0803");
        feed(0, "TIME = 2108");
        feed(0, "NAME = JANE DOE");
        feed(0, "NMBR = 6265559876");
        tick(13);
        expect("back-to-back calls inside burst window both emit",
            "ok:2135551234::rings=1 | ok:6265559876:JANE DOE:rings=0");

        // 12. "NAME = O" marks an absent name.
        feed(30, "RING");
        feed(1, "DATE = 0803");
        feed(0, "NAME = O");
        feed(0, "NMBR = 7145550144");
        tick(13);
        expect("NAME=O is an absence marker, not a name",
            "ok:7145550144::rings=1");

        // 13. Anonymous call: both fields are P (Private).
        feed(30, "RING");
        feed(1, "DATE = 0803");
        // With both fields P, the call is reported as private with no number or name.
        feed(0, "NAME = P");
        feed(0, "NMBR = P");
        tick(13);
        expect("anonymous call: both NAME and NMBR are P",
            "private:::rings=1");

        // --- port spec parser (pure function, no port needed) ---
        Action<string, string, string> check = (what, got, expect_) =>
        {
            if (got != expect_) { failures++; Console.WriteLine($"FAIL {what}\n  expect: {expect_}\n  got:    {got}"); }
            else Console.WriteLine($"ok   {what}");
        };

        // Expected behaviour: trim each entry, split on commas, drop empty entries and remove
        // case-insensitive repeats, keeping the first spelling.
        check("parse empty port spec",
            string.Join(",", CidModem.ParsePortSpec("")),
            "");
        check("parse single port spec",
            string.Join(",", CidModem.ParsePortSpec(" COM3 ")),
            "COM3");
        check("parse dual ports with dedup (case-insensitive)",
            string.Join(",", CidModem.ParsePortSpec(" COM3 , COM4 , com3 , ")),
            "COM3,COM4");

        // Two independent aggregators fed interleaved frames must not mix metadata.
        var dual = new List<string>();
        // Each aggregator has its own callback that tags output with its port.
        var a1 = new CidCallAggregator();
        var a2 = new CidCallAggregator();
        a1.OnCall = (c, reason) => dual.Add($"COM3:{reason}:{c.Number}:{c.Name}");
        a2.OnCall = (c, reason) => dual.Add($"COM4:{reason}:{c.Number}:{c.Name}");
        DateTime td = new DateTime(2026, 11, 20, 12, 0, 0);
        // No Tick is called, so both emits must come from HandleLine itself once NMBR follows
        // NAME.
        a1.HandleLine("RING", td);
        a2.HandleLine("RING", td);
        a1.HandleLine("NAME = ALICE", td.AddSeconds(1));
        a2.HandleLine("NAME = BOB", td.AddSeconds(1));
        a1.HandleLine("NMBR = 6265550001", td.AddSeconds(1));
        a2.HandleLine("NMBR = 6265550001", td.AddSeconds(1));
        check("dual modems isolate aggregators concurrently",
            string.Join(" | ", dual),
            "COM3:ok:6265550001:ALICE | COM4:ok:6265550001:BOB");

        // --- Whozz calling packet parser + deduper (all pure) ---

        Func<string, string> whozzParse = raw =>
            WhozzCallingParser.Parse(raw, out var rec)
                ? $"{rec.Port}|{rec.Reason}|{rec.Call.Number}|{rec.Call.Name}|{rec.Call.Date}|{rec.Call.Time}"
                : "IGNORE";

        // Expected fields are port|reason|number|name|date|time, with the number reduced to
        // digits, the date as four digits and the time converted to 24-hour HHMM, so 02:30 PM
        // becomes 1430.
        check("whozz standard Basic POS with '$' inside 21-byte header",
            whozzParse("^^<U>000001<S>AB$123$01 I S 0000 G A0 05/15 02:30 PM 770-263-7111   CALLERID.COM___\r\n"),
            "whozz:line1|ok|7702637111|CALLERID.COM|0515|1430");

        // 12:05 AM must map to hour 00, giving 0005, and the leading 1 stays in the 11-digit
        // number.
        check("whozz line 2 + 12:05 AM + 11-digit number",
            whozzParse("^^<U>000001<S>000001$02 I S 0000 G A0 09/26 12:05 AM 1-626-555-9876 JANE DOE       \r\n"),
            "whozz:line2|ok|16265559876|JANE DOE|0926|0005");

        // The compact form has no spaces between its leading flags and must parse to the same
        // fields.
        check("whozz compact inbound start",
            whozzParse("^^0112345$01IS0000R 1 03/02 10:45 AM 770-555-1234  JOHN SMITH     "),
            "whozz:line1|ok|7705551234|JOHN SMITH|0302|1045");

        // This format omits the flag block before the date and still parses.
        check("whozz TCI format (DIP 3 ON)",
            whozzParse("^^<U>000001<S>000001$02 9/26 11:28 AM 770-263-7111   CALLERID.COM\r\n"),
            "whozz:line2|ok|7702637111|CALLERID.COM|0926|1128");

        // Parentheses, space and hyphen are stripped, leaving only digits.
        check("whozz parenthesized phone number",
            whozzParse("01 I S 0000 G A0 11/20 12:30 PM (626) 555-1234  ALICE WANG"),
            "whozz:line1|ok|6265551234|ALICE WANG|1120|1230");

        // Reason codes: Private, Out-of-Area (with and without hyphen), No-Caller-ID.
        check("whozz Private call",
            whozzParse("^^<U>000001<S>000001$01 I S 0000 G A0 05/15 02:30 PM Private        Private        "),
            "whozz:line1|private|||0515|1430");
        check("whozz Out-of-Area call",
            whozzParse("^^<U>000001<S>000001$02 I S 0000 G A0 05/15 02:30 PM Out-of-Area    Out-of-Area    "),
            "whozz:line2|unavailable|||0515|1430");
        // The spaced spelling must map to unavailable just like the hyphenated one.
        check("whozz Out of Area (spaces)",
            whozzParse("02 I S 0000 G A0 05/15 02:30 PM Out of Area    O"),
            "whozz:line2|unavailable|||0515|1430");
        check("whozz No-Caller-ID",
            whozzParse("01 I S 0000 G A0 05/15 02:30 PM No-Caller-ID"),
            "whozz:line1|unavailable|||0515|1430");

        // Outbound and call-end packets must be ignored, not reported as incoming calls.
        check("whozz outbound call ignored",
            whozzParse("^^<U>000001<S>000001$01 O S 0000 G A0 05/15 02:30 PM 770-263-7111   OUTGOING"),
            "IGNORE");
        // Only the second flag differs from an accepted record, and the parser must still reject
        // it.
        check("whozz call end ignored",
            whozzParse("^^<U>000001<S>000001$01 I E 0125 G A0 05/15 02:30 PM 770-263-7111   CALLERID.COM"),
            "IGNORE");

        // Too short to hold date, time or number, so Parse is expected to return false.
        check("whozz real-time ring/hook short record ignored",
            whozzParse("^^<U>000001<S>000001$01 R"),
            "IGNORE");

        check("whozz random noise ignored",
            whozzParse("hello world"),
            "IGNORE");

        // Repeated identical records are suppressed; another line, a later redial
        // and a private call after its window are not.
        var deduper = new WhozzCallingDeduper();
        // The return values of these parses are not checked, so the deduper checks depend on these
        // three strings parsing as in the checks above.
        WhozzCallRecord r1, r2, r3;
        WhozzCallingParser.Parse("01 I S 0000 G A0 05/15 02:30 PM 770-263-7111   CALLERID.COM", out r1);
        WhozzCallingParser.Parse("02 I S 0000 G A0 05/15 02:30 PM 770-263-7111   CALLERID.COM", out r2);
        WhozzCallingParser.Parse("01 I S 0000 G A0 05/15 02:31 PM Private", out r3);
        DateTime dtime = new DateTime(2026, 11, 20, 12, 0, 0);

        // Four copies 200 ms apart, spanning 600 ms in total, must produce a single emit.
        int emits = 0;
        for (int i = 0; i < 4; i++)
        {
            if (deduper.ShouldEmit(r1, dtime.AddMilliseconds(i * 200))) emits++;
        }
        check("whozz 4 duplicate UDP bursts emit once", emits.ToString(), "1");
        check("whozz same number on line 2 emits independently", deduper.ShouldEmit(r2, dtime.AddMilliseconds(500)) ? "y" : "n", "y");
        check("whozz redial after 25s emits again", deduper.ShouldEmit(r1, dtime.AddSeconds(30)) ? "y" : "n", "y");
        check("whozz private burst 1 emits", deduper.ShouldEmit(r3, dtime.AddSeconds(40)) ? "y" : "n", "y");
        // Only 0.5 s after the last private emit, so it is suppressed; the next check at 46 s is 6
        // s after that emit and must pass.
        check("whozz private burst 2 within 5s deduped", deduper.ShouldEmit(r3, dtime.AddSeconds(40.5)) ? "y" : "n", "n");
        check("whozz private call after 5s emits", deduper.ShouldEmit(r3, dtime.AddSeconds(46)) ? "y" : "n", "y");

        // --- end-to-end UDP datagram handling through a loopback socket ---
        //
        // The receiver gets 3 datagrams for line 1 and 2 for line 2 on an ephemeral
        // port; only one call per line must be reported.
        int testPort;
        // Binds to port 0 to obtain a free ephemeral port, then releases it for the receiver to
        // bind.
        using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
        {
            probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            testPort = ((IPEndPoint)probe.LocalEndPoint).Port;
        }

        // Read and written only through Volatile so the receiver thread sees the stop request.
        bool stopUdp = false;
        var udpPayloads = new List<string>();
        object udpLock = new object();
        // Background thread, so a receiver that never returns does not keep the process alive.
        var receiverThread = new Thread(() =>
        {
            CidModem.RunWhozzUdpLoop(testPort, json =>
            {
                lock (udpLock) { udpPayloads.Add(json); }
            }, () => Volatile.Read(ref stopUdp));
        }) { IsBackground = true };
        receiverThread.Start();
        Thread.Sleep(100); // give the socket time to bind before we send

        using (var client = new UdpClient())
        {
            byte[] line1 = Encoding.ASCII.GetBytes("^^<U>000001<S>AB$123$01 I S 0000 G A0 11/20 07:10 PM 626-555-0001   ALICE          \r\n");
            byte[] line2 = Encoding.ASCII.GetBytes("^^<U>000001<S>AB$123$02 I S 0000 G A0 11/20 07:10 PM 213-555-0002   BOB            \r\n");
            for (int i = 0; i < 3; i++) client.Send(line1, line1.Length, "127.0.0.1", testPort);
            for (int i = 0; i < 2; i++) client.Send(line2, line2.Length, "127.0.0.1", testPort);
        }

        // Polls for up to 2 s until both expected payloads arrive.
        var deadline = DateTime.Now.AddSeconds(2);
        while (DateTime.Now < deadline)
        {
            lock (udpLock)
            {
                if (udpPayloads.Count >= 2) break;
            }
            Thread.Sleep(10);
        }
        // Short extra wait so that a late duplicate emit would still be counted.
        Thread.Sleep(50);
        Volatile.Write(ref stopUdp, true);
        // Join has a 2 s timeout, so a receiver that ignores the flag cannot stall the test.
        receiverThread.Join(2000);

        int udpEmitCount;
        bool gotLine1Json, gotLine2Json;
        lock (udpLock)
        {
            udpEmitCount = udpPayloads.Count;
            // Each JSON payload is matched by its port tag and digits-only number.
            gotLine1Json = udpPayloads.Exists(s => s.Contains("\"port\":\"whozz:line1\"") && s.Contains("\"number\":\"6265550001\""));
            gotLine2Json = udpPayloads.Exists(s => s.Contains("\"port\":\"whozz:line2\"") && s.Contains("\"number\":\"2135550002\""));
        }
        // Passes only with exactly two payloads, one for each line.
        check("whozz real loopback UDP dual-line bursts deduplicated cleanly",
            $"{udpEmitCount}:{gotLine1Json}:{gotLine2Json}", "2:True:True");

        Console.WriteLine(failures == 0 ? "CID selftest: ALL PASS" : $"CID selftest: {failures} FAILURE(S)");
        // Nonzero return reports any failure to the caller.
        return failures == 0 ? 0 : 1;
    }
}

} // namespace rua_server
