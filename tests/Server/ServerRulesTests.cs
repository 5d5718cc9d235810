using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using melmelor;
using Xunit;

namespace Tests.Server
{
    /// <summary>
    /// The rules under the server's jobs, run in this process against rua_server's own statics
    /// (private, so reached by reflection). No reader: rua.Reader is never initialised here.
    /// </summary>
    public class ServerRulesTests
    {
        /// <summary>
        /// The server type is found by name in the assembly of rua.Reader, since it can't be named
        /// directly.
        /// </summary>
        private static readonly Type Server = typeof(rua.Reader).Assembly.GetType("rua_server.rua_server");
        private const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

        private static object Call(string method, params object[] args)
        {
            return Server.GetMethod(method, Statics).Invoke(null, args);
        }

        private static object Get(string field)
        {
            return Server.GetField(field, Statics).GetValue(null);
        }

        private static void Set(string field, object value)
        {
            Server.GetField(field, Statics).SetValue(null, value);
        }

        private static void SetReader(string field, object value)
        {
            typeof(rua.Reader).GetField(field, Statics).SetValue(null, value);
        }

        /// <summary>
        /// The slot statics outlive each test, so each slot test starts and ends here. A watchdog
        /// generation of 0 means no barrier.
        /// </summary>
        private static void ClearSlot()
        {
            Set("currentWriter", null);
            Set("currentCommand", null);
            Set("activeWatchdogResetGen", 0);
        }

        // A broadcast listener: a client writer added to the server's list.
        private static MemoryStream Listen()
        {
            MemoryStream ms = new MemoryStream();
            var clients = (List<StreamWriter>)Get("connectedClients");
            // AutoFlush puts each broadcast into the stream at once, where Count can see it.
            lock (clients) clients.Add(new StreamWriter(ms) { AutoFlush = true });
            return ms;
        }

        private static int Count(MemoryStream ms, string text)
        {
            string all = Encoding.UTF8.GetString(ms.ToArray());
            int n = 0;
            // The search steps one character at a time, so overlapping matches are counted too.
            for (int i = all.IndexOf(text); i >= 0; i = all.IndexOf(text, i + 1)) n++;
            return n;
        }

        [Fact]
        public void Slot_is_taken_by_one_command_and_freed_only_by_its_owner_or_its_own_reply()
        {
            ClearSlot();
            StreamWriter a = new StreamWriter(Stream.Null), b = new StreamWriter(Stream.Null);
            Assert.True((bool)Call("TryAcquireWriter", a, "cpm"));
            Assert.False((bool)Call("TryAcquireWriter", b, "startusb"));
            // A release by a writer that doesn't own the slot leaves the claim as it is.
            Call("ReleaseWriterIfOwned", b, "not the owner");
            // A reply for a different command takes nothing and leaves the slot held.
            Assert.Null(Call("TakePendingWriterFor", "startusb"));
            Assert.Same(a, Get("currentWriter"));
            // The owner's own reply hands back its writer and frees the slot, which is why b can
            // take it next.
            Assert.Same(a, Call("TakePendingWriterFor", "cpm"));
            Assert.True((bool)Call("TryAcquireWriter", b, "startusb"));
            Call("ReleaseWriterIfOwned", b, "done");
            Assert.Null(Get("currentWriter"));

            // An orphaned cpm keeps the slot until its drain time has passed.
            Set("currentWriter", Get("OrphanedCpmSink"));
            Set("currentWriterSetTime", DateTime.Now);
            Assert.False((bool)Call("TryAcquireWriter", a, "cpm"));
            // 16 s ago is past the 15 s drain of an orphaned cpm.
            Set("currentWriterSetTime", DateTime.Now.AddSeconds(-16));
            Assert.True((bool)Call("TryAcquireWriter", a, "cpm"));
            ClearSlot();
        }

        [Fact]
        public void Watchdog_clears_a_stale_claim_and_its_barrier_holds_until_its_own_reset_answers_or_ages_out()
        {
            ClearSlot();
            StreamWriter a = new StreamWriter(Stream.Null), b = new StreamWriter(Stream.Null);
            Assert.True((bool)Call("TryAcquireWriter", a, "cpm"));
            // 91 s makes the claim older than the watchdog's staleness limit.
            Set("currentWriterSetTime", DateTime.Now.AddSeconds(-91));
            // The caller that finds the stale claim is refused; the claim is gone. The reset has no
            // device manager to reach here and throws, which lifts the barrier at once.
            Assert.False((bool)Call("TryAcquireWriter", b, "startusb"));
            Assert.Null(Get("currentWriter"));
            ServerProcess.WaitFor(() => (int)Get("activeWatchdogResetGen") == 0, 5000, "barrier lifted after a failed reset");
            Assert.True((bool)Call("TryAcquireWriter", b, "startusb"));
            ClearSlot();

            Set("activeWatchdogResetGen", 7);
            Set("watchdogResetSince", DateTime.Now);
            Assert.False((bool)Call("TryAcquireWriter", a, "cpm"));
            // Only the answer of the reset whose generation matches lifts the barrier.
            Call("OnWatchdogResetResponse", 6, "{}");       // an older reset's answer
            Assert.Equal(7, (int)Get("activeWatchdogResetGen"));
            Call("OnWatchdogResetResponse", 7, "{}");
            Assert.True((bool)Call("TryAcquireWriter", a, "cpm"));
            ClearSlot();

            Set("activeWatchdogResetGen", 8);
            // With no answer at all, a barrier 91 s old ages out.
            Set("watchdogResetSince", DateTime.Now.AddSeconds(-91));
            Assert.True((bool)Call("TryAcquireWriter", a, "cpm"));
            ClearSlot();
        }

        [Fact]
        public void Battery_events_go_out_on_a_new_5_percent_bucket_or_status_and_two_not_connected_polls_in_a_row_invalidate()
        {
            // With no last key, the first reading always goes out.
            Set("lastBatteryKey", null);
            MemoryStream ms = Listen();
            Call("OnBatteryJsonForCloud", "{\"BatteryInfoStatus\":\"Normal\",\"BatteryInfoCapacity\":\"82\"}");
            // 82 and 84 fall in the same 5% bucket (82/5 = 16, 84/5 = 16), so only one event goes
            // out. 85 starts bucket 17 and sends one, and the status change sends the third.
            Call("OnBatteryJsonForCloud", "{\"BatteryInfoStatus\":\"Normal\",\"BatteryInfoCapacity\":\"84\"}");
            Assert.Equal(1, Count(ms, "\"ev\":\"battery\""));
            Call("OnBatteryJsonForCloud", "{\"BatteryInfoStatus\":\"Normal\",\"BatteryInfoCapacity\":\"85\"}");
            Call("OnBatteryJsonForCloud", "{\"BatteryInfoStatus\":\"Charging\",\"BatteryInfoCapacity\":\"85\"}");
            Assert.Equal(3, Count(ms, "\"ev\":\"battery\""));

            const string notConnected = "{\"ResponseCode\":\"Error\",\"ErrorCode\":\"CardReaderNotConnected\"}";
            // The invalidation needs cached device info and a connected state to clear.
            rua.Reader.deviceInfoData = new Dictionary<string, string> { ["InterfaceDeviceSerialNumber"] = "S" };
            Set("lastKnownConnected", true);
            int gen = rua.Reader.SessionGen;
            Call("OnBatteryJsonForCloud", notConnected);
            // A good poll in between resets the count, so the next not-connected poll is only the
            // first in a row.
            Call("OnBatteryJsonForCloud", "{\"BatteryInfoStatus\":\"Normal\",\"BatteryInfoCapacity\":\"85\"}");
            Call("OnBatteryJsonForCloud", notConnected);
            Assert.NotNull(rua.Reader.deviceInfoData);
            Call("OnBatteryJsonForCloud", notConnected);
            Assert.Null(rua.Reader.deviceInfoData);
            // The invalidation bumps the session generation exactly once and broadcasts one
            // disconnected event.
            Assert.Equal(gen + 1, rua.Reader.SessionGen);
            Assert.Equal(1, Count(ms, "\"ev\":\"disconnected\",\"message\":\"CardReaderNotConnected\""));
            // The recovery job it posted has run before the next test.
            FieldInfo pending = typeof(rua.Reader).GetField("sessionJobsPending", Statics);
            // Otherwise the recovery job could change the shared statics during the next test.
            ServerProcess.WaitFor(() => (int)pending.GetValue(null) == 0, 5000, "session jobs");
        }

        [Fact]
        public void Session_generations_keep_a_stale_open_uncached_and_skip_a_superseded_reconnect()
        {
            List<string> opened = new List<string>();
            rua.Reader.SetOnUsbConnectedWithDeviceInfo(new rua_server.OnUsbConnectedDelegate(json => { lock (opened) opened.Add(json); }));
            var capabilities = new Dictionary<Parameter, object> { [Parameter.InterfaceDeviceSerialNumber] = "S1" };
            rua.Reader.deviceInfoData = null;

            // An open that finishes under the generation it started with is cached, and a later
            // startUsb answers at once from that cache.
            DateTime before = DateTime.Now;
            // An open generation equal to the current one marks the open as begun in this session.
            SetReader("openGen", rua.Reader.SessionGen);
            new rua.Reader.DevResponseHandlerOveride().onResponse(capabilities);
            Assert.Equal("S1", rua.Reader.deviceInfoData["InterfaceDeviceSerialNumber"]);
            Assert.True(rua.Reader.DeviceInfoSetAt >= before);
            // The second identical entry is startUsb answering from the cache, with no reader
            // involved.
            rua.Reader.startUsb();
            Assert.Equal(new[] { "{\"InterfaceDeviceSerialNumber\":\"S1\"}", "{\"InterfaceDeviceSerialNumber\":\"S1\"}" }, opened);

            // One overtaken by a bump is reported stale and not cached.
            rua.Reader.deviceInfoData = null;
            SetReader("openGen", rua.Reader.SessionGen);
            // Bumping after the open began makes its answer stale.
            rua.Reader.BumpSessionGen();
            new rua.Reader.DevResponseHandlerOveride().onResponse(capabilities);
            Assert.Null(rua.Reader.deviceInfoData);
            Assert.Equal("{\"ErrorCode\":\"StaleSession\"}", opened[2]);

            // Recovery reconnects only while its generation is still current (here the reconnect
            // finds no device manager and answers CardReaderNotConnected).
            ClearSlot();
            // An older generation is skipped, so no answer is added and the count stays at 3.
            Call("RecoverReaderSession", "test", rua.Reader.SessionGen - 1, null);
            Assert.Equal(3, opened.Count);
            Call("RecoverReaderSession", "test", rua.Reader.SessionGen, null);
            Assert.Equal("{\"ErrorCode\":\"CardReaderNotConnected\"}", opened[3]);
        }
    }
}
