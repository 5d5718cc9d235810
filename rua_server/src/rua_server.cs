using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Timers;
using Newtonsoft.Json;

namespace rua_server
{
    class rua_server
    {
        static StreamWriter currentWriter = null;
        static System.Timers.Timer batteryHeartbeatTimer = null;
        // Guards currentWriter: check-and-set, TakePendingWriter and
        // ReleaseDisconnectedClient must be atomic so a close racing a command
        // handshake cannot hand a stale writer to the next command.
        static readonly object writerLock = new object();
        /// <summary>
        /// Always set and cleared together with currentWriter under writerLock;
        /// TakePendingWriterFor compares it to decide whether a callback belongs to the pending
        /// command.
        /// </summary>
        static string currentCommand = null;        // which in-flight reader command currentWriter belongs to
        /// <summary>
        /// Claim age is measured from here. Past PendingCommandTimeoutSec the claim stops blocking
        /// heartbeats and recovery, and the next command triggers the watchdog.
        /// </summary>
        static DateTime currentWriterSetTime = DateTime.MinValue;  // when the in-flight command's writer was claimed
        /// <summary>
        /// Compared only by reference. While it holds the slot, a new command is refused for up to
        /// OrphanedCpmDrainSec, and any late reader answer is written into a null stream.
        /// </summary>
        static readonly StreamWriter OrphanedCpmSink = new StreamWriter(Stream.Null);  // sentinel: a cpm whose client disconnected, reader still open
        static readonly List<StreamWriter> connectedClients = new List<StreamWriter>();
        static readonly object ioLock = new object();

        // Last known reader health, for pushing it to clients that connect later
        // (otherwise a client that's up but connects after the reader already
        // reported still thinks it's disconnected).
        static readonly object readerHealthLock = new object();
        static bool readerHealthKnown = false;
        static bool lastKnownConnected = false;
        static int disconnectedTicks = 0;
        // Why the reader is currently down — the ErrorCode of a failed open or the
        // reason a session was invalidated. Cleared on a successful open. Surfaced in
        // disconnected/stillDisconnected events so diagnostics name the real cause.
        static volatile string lastReaderError = null;

        // Consecutive battery polls that came back CardReaderNotConnected. A single
        // blip is ignored; the session is only invalidated after
        // BatteryNotConnectedThreshold in a row.
        static int batteryNotConnectedStreak = 0;

        // Rate limit on "usbInserted": the watcher can fire several events per insert,
        // each spawning a reconnect task.
        static readonly object insertDebounceLock = new object();
        static DateTime lastInsertReconnect = DateTime.MinValue;   // guarded by insertDebounceLock

        // Latest battery status fields, for change detection (5% buckets + status change).
        static string lastBatteryKey = null;
        static DateTime lastBatterySent = DateTime.MinValue;

        // Watchdog reset state: a pending command that got no reader callback for
        // PendingCommandTimeoutSec is force-cleared and the device is reset. New
        // commands and battery heartbeats wait until the device has answered the
        // reset, or until the barrier is abandoned.
        static int watchdogResetGen = 0;         // monotonic reset generation counter
        /// <summary>
        /// Read and written only under writerLock. RunWatchdogReset, OnWatchdogResetResponse and
        /// the exception path clear it only when it still equals their own gen.
        /// </summary>
        static int activeWatchdogResetGen = 0;   // the unanswered reset's gen (0 = none); a stale late reset answer cannot clear a newer one
        static DateTime watchdogResetSince = DateTime.MinValue; // since when the reset is unanswered
        static int UsbInsertSettleMs = 2000;     // settle after a USB insert before reconnect
        /// <summary>
        /// Besides timing out claims, this also caps how long a claim can make the heartbeat and
        /// RecoverReaderSession skip work.
        /// </summary>
        const int PendingCommandTimeoutSec = 90;  // claim longer than any legit device op -> stale-writer safety net
        const int OrphanedCpmDrainSec = 15;      // how long we wait for the reader to answer a cpm whose client disconnected — past this the slot is freed
        const int BatteryNotConnectedThreshold = 2; // consecutive CNC battery polls before forcing a fresh session
        /// <summary>
        /// This must stay below the 90s abandon age in WatchdogResetBlocking, so a reset that is
        /// sent still gets some time to answer before the barrier lifts.
        /// </summary>
        const int WatchdogResetDispatchMaxAgeSec = 45; // a reset older than this by the time its send task starts is skipped
        const string MissedRemovalReason = "UsbInsertedWithoutRemoval";

        static StreamWriter TakePendingWriter()
        {
            // Callback path is cold (reader op completed) — blocking here is fine.
            lock (writerLock)
            {
                StreamWriter w = CurrentPendingWriter();
                if (w == null) return null;     // not a cpm's slot: it stays
                currentWriter = null;
                currentCommand = null;
                return w;
            }
        }

        // Like TakePendingWriter but only clears the pending slot when the in-flight
        // command is the SAME cmd the caller is about to respond to, so a response
        // is never dispatched to an unrelated caller.
        static StreamWriter TakePendingWriterFor(string cmdName)
        {
            lock (writerLock)
            {
                if (currentWriter == null) return null;             // already taken
                if (currentCommand != cmdName)
                {
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] pending '{currentCommand}' kept: not a {cmdName} reply");
                    return null;
                }
                StreamWriter w = currentWriter;
                currentWriter = null;
                currentCommand = null;
                return w;
            }
        }

        // Send one status event to every connected client (fire-and-forget; a dead
        // socket is skipped — the client removes it on its own disconnect).
        static void BroadcastStatus(string json)
        {
            List<StreamWriter> snapshot;
            lock (connectedClients) snapshot = new List<StreamWriter>(connectedClients);
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] status -> {snapshot.Count} client(s): {json}");
            if (snapshot.Count == 0)
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] ⚠️ status broadcast had NO connected clients — nobody received this");
            foreach (StreamWriter w in snapshot)
            {
                try { lock (ioLock) w.WriteLine("status" + json + "\r\r\n"); }
                catch (Exception) { /* client gone; reaped on its disconnect */ }
            }
        }

        // Forward battery status poll results to connected clients so the POS can show
        // a battery icon. Sent only when the percent bucket or status changes, with a
        // 10-minute keep-alive.
        static void OnBatteryJsonForCloud(string json)
        {
            try
            {
                bool recovered = false;
                lock (readerHealthLock)
                {
                    if (ExtractJsonValue(json, "ErrorCode") == "CardReaderNotConnected")
                    {
                        // With a threshold of 2, polls of CNC, OK, CNC never invalidate because
                        // the OK resets the streak. Polls of CNC, CNC invalidate on the second
                        // one.
                        if (++batteryNotConnectedStreak >= BatteryNotConnectedThreshold)
                        {
                            // The streak is reset here, so a reader that stays unreachable
                            // invalidates again only after another full run of failed polls.
                            batteryNotConnectedStreak = 0;
                            // only a session that is still cached as open needs invalidating
                            recovered = RUAReader.deviceInfoData != null;
                        }
                    }
                    else
                    {
                        batteryNotConnectedStreak = 0;
                    }
                }
                // This is called outside readerHealthLock because InvalidateReaderSession takes
                // that lock itself and then posts a session job.
                if (recovered) InvalidateReaderSession("CardReaderNotConnected");
                string status = ExtractJsonValue(json, "BatteryInfoStatus");
                string capacityStr = ExtractJsonValue(json, "BatteryInfoCapacity");
                int pct;
                // Capacities 80 to 84 fall into bucket 16, so going from 82% to 84% is not sent,
                // but going from 84% to 85% is. A non-numeric capacity is used as it stands.
                string key = status + "|" + (int.TryParse(capacityStr, out pct) ? (pct / 5).ToString() : capacityStr);
                bool changed = key != lastBatteryKey;
                // An unchanged key is still sent again once 10 minutes have passed since the last
                // send, as a keep-alive.
                if (!changed && (DateTime.Now - lastBatterySent).TotalMinutes < 10) return;
                lastBatteryKey = key;
                lastBatterySent = DateTime.Now;
                BroadcastStatus("{\"ev\":\"battery\",\"data\":" + json + "}");
            }
            catch (Exception) { /* never let a status push break the battery loop */ }
        }

        // A failed/unusable session is invalidated: clients are told the reader is down,
        // the session is taken for teardown and recovery runs on the session job queue.
        static void InvalidateReaderSession(string reason)
        {
            // The generation is bumped before anything is torn down, so any older recovery job
            // still queued will see SessionGen move on and skip its reconnect.
            int gen = RUAReader.BumpSessionGen();
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] reader session invalidated: {reason} (session gen -> {gen})");
            lock (readerHealthLock)
            {
                readerHealthKnown = true;
                RUAReader.deviceInfoData = null;
                lastReaderError = reason;
                disconnectedTicks = 0;
                batteryNotConnectedStreak = 0;
                // The disconnected event is sent only on a real up-to-down change. Repeated
                // invalidations while already down stay silent.
                if (lastKnownConnected)
                {
                    lastKnownConnected = false;
                    BroadcastStatus("{\"ev\":\"disconnected\"" + ReaderErrorField() + "}");
                }
            }
            // The device handle is taken now, on the caller's thread, so teardown acts on this
            // session even if a new one is opened before the job runs.
            melmelor.Device dev = RUAReader.TakeSessionForTeardown();
            RUAReader.PostSessionJob("invalidate: " + reason, () => RecoverReaderSession(reason, gen, dev));
        }

        // Job-queue tail of InvalidateReaderSession: tear the native session down, then
        // reconnect unless a newer session generation superseded this one or a
        // command/reset is still in flight (the heartbeat reconnects then).
        static void RecoverReaderSession(string reason, int gen, melmelor.Device dev)
        {
            RUAReader.TeardownNativeSession(reason, dev);
            // Teardown always runs. Only the reconnect is skipped when another invalidation or a
            // removal has bumped the generation since.
            if (RUAReader.SessionGen != gen)
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] session recovery ({reason}): superseded by gen {RUAReader.SessionGen}, skip reconnect");
                return;
            }
            // Reconnecting now could disturb a command or watchdog reset that is still waiting for
            // its callback. The 60s heartbeat reconnects once that is over.
            if (LiveReaderOperationBlocks())
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] session recovery ({reason}): command/reset in flight, reconnect deferred to heartbeat");
                return;
            }
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] session recovery ({reason}): reconnecting (startUsb)");
            RUAReader.startUsb();
        }

        // disconnectDevice() got no callback in time: log it, tell clients, carry on.
        static void OnTeardownHung(string reason, int waitedMs)
        {
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] teardown hung: disconnectDevice ({reason}) got no callback within {waitedMs}ms; continuing with reconnect");
            BroadcastStatus(JsonConvert.SerializeObject(new Dictionary<string, object> { ["ev"] = "teardownHung", ["message"] = reason ?? "", ["ageSec"] = waitedMs / 1000 }));
        }

        // Is a reader command (claimed within PendingCommandTimeoutSec) or an unanswered
        // watchdog reset still in flight?
        static bool LiveReaderOperationBlocks()
        {
            lock (writerLock)
            {
                // gate on claim age, so a stale claim cannot block recovery indefinitely
                if (currentWriter != null && (DateTime.Now - currentWriterSetTime).TotalSeconds < PendingCommandTimeoutSec) return true;
                // This can clear an expired barrier as a side effect, so it must be called while
                // writerLock is held.
                return WatchdogResetBlocking();
            }
        }

        // Card progress messages from the SDK, forwarded as a status event.
        static void OnCardProgressForClients(string message)
        {
            BroadcastStatus(JsonConvert.SerializeObject(new Dictionary<string, string> { ["ev"] = "cardProgress", ["message"] = message ?? "" }));
        }

        static string ExtractJsonValue(string json, string field)
        {
            // This only matches string values. A number, bool or null field, or a value with an
            // escaped quote, gives "".
            var m = System.Text.RegularExpressions.Regex.Match(json, "\"" + field + "\"\\s*:\\s*\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : "";
        }

        // `,"message":"..."` suffix for disconnected events when the reader is down for
        // a known reason. Empty while the cause is unknown.
        static string ReaderErrorField()
        {
            string err = lastReaderError;
            // Backslashes and quotes are removed rather than escaped, so the hand-built JSON stays
            // parseable whatever text the error holds.
            return string.IsNullOrEmpty(err) ? "" : ",\"message\":\"" + err.Replace("\\", "").Replace("\"", "") + "\"";
        }

        // Last known reader health as a snapshot event for a freshly connected client, so
        // a client that comes up after the reader already reported still knows its state.
        //
        // Lock order: readerHealthLock (outer) -> ioLock (inner, the snapshot write).
        static void SendReaderHealthSnapshot(StreamWriter writer, string clientEndPoint)
        {
            lock (readerHealthLock)
            {
                // The snapshot is built and written under the same lock the broadcasts use, so a
                // transition cannot be sent between the two and leave this client with old state.
                string snapshot = CurrentReaderHealthSnapshotLocked();
                if (snapshot == null) return;   // reader state not yet known
                try
                {
                    lock (ioLock) writer.WriteLine("status" + snapshot + "\r\r\n");
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{clientEndPoint}] reader health snapshot: {snapshot}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{clientEndPoint}] reader health snapshot failed: {ex.Message}");
                }
            }
        }

        // Builds the snapshot event: connected (with serial) for a live session,
        // otherwise disconnected with the known reason. MUST be called with
        // readerHealthLock held.
        static string CurrentReaderHealthSnapshotLocked()
        {
            if (!readerHealthKnown) return null;   // reader state not yet known
            // Both checks are needed: a session can be nulled by removal or invalidation before
            // lastKnownConnected is updated.
            if (lastKnownConnected && RUAReader.deviceInfoData != null)
            {
                string serial = ExtractJsonValue(JsonConvert.SerializeObject(RUAReader.deviceInfoData), "InterfaceDeviceSerialNumber");
                return "{\"ev\":\"connected\",\"snapshot\":true,\"serial\":\"" + serial + "\"}";
            }
            return "{\"ev\":\"disconnected\",\"snapshot\":true" + ReaderErrorField() + "}";
        }

        static string CurrentReaderHealthSnapshot()
        {
            lock (readerHealthLock)
            {
                return CurrentReaderHealthSnapshotLocked();
            }
        }

        // Answer a pending startusb, then push a "connected" status event once per
        // down->up transition, or record why the open failed.
        static void OnUsbConnectedCB(string deviceInfo)
        {
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] reader callback OnUsbConnectedCB: {deviceInfo}");
            // Only a pending startusb is answered. A connect caused by the heartbeat, a USB insert
            // or recovery leaves another client's cpm claim alone.
            StreamWriter w = TakePendingWriterFor("startusb");
            if (w != null)
            {
                // Insert(0, ...) puts the callback name in front of the JSON; clients split
                // replies on this tag.
                try { lock (ioLock) w.WriteLine(deviceInfo.Insert(0, "OnUsbConnectedCB") + "\r\r\n"); }
                catch (Exception ex) { Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] OnUsbConnectedCB: client is gone, response dropped: {ex.Message}"); }
            }

            // Track reader health and tell clients about the real up<->down transition only.
            lock (readerHealthLock)
            {
                readerHealthKnown = true;
                bool up = (RUAReader.deviceInfoData != null);   // the success path caches the DeviceInfo
                if (up)
                {
                    lastReaderError = null;
                    if (!lastKnownConnected)
                    {
                        lastKnownConnected = true;
                        disconnectedTicks = 0;
                        batteryNotConnectedStreak = 0;
                        BroadcastStatus("{\"ev\":\"connected\",\"serial\":\"" + ExtractJsonValue(deviceInfo, "InterfaceDeviceSerialNumber") + "\"}");
                    }
                }
                else
                {
                    // Open failed — remember WHY (DeviceInfo.ErrorCode).
                    string err = ExtractJsonValue(deviceInfo, "ErrorCode");
                    // StaleSession is not recorded, so it cannot overwrite the real cause of the
                    // outage.
                    if (err != "" && err != "StaleSession") lastReaderError = err;
                }
            }
        }

        static void OnGotCardDataCB(string cardData)
        {
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] reader callback OnGotCardDataCB ({cardData.Length} chars)");
            // Plain substring checks. The flag must appear exactly in this compact form, with no
            // whitespace, to be noticed.
            bool fastReturn = cardData.Contains("\"ContactlessFastReturn\":true");   // early answer: the command stays pending
            bool cpmCleanup = cardData.Contains("\"ContactlessFastCleanup\":true");
            // A fast return only peeks at the writer so the final card-data callback can still
            // find and release it. All other card data takes the slot. Only a cpm's slot, live or
            // orphaned, is peeked at or taken.
            StreamWriter writer = fastReturn ? CurrentPendingWriter() : TakePendingWriter();
            if (writer != null)
            {
                try
                {
                    string tag = cpmCleanup ? "contactlessCleanup" : "OnGotCardDataCB";
                    lock (ioLock) writer.WriteLine(cardData.Insert(0, tag) + "\r\r\n");
                }
                catch (Exception ex) { Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] OnGotCardDataCB: client is gone, response dropped: {ex.Message}"); }
            }
            else
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] OnGotCardDataCB: no pending client (stale/heartbeat response), dropped");
            }
        }

        // Peek at the pending writer while it belongs to a cpm, live or orphaned (no take semantics).
        static StreamWriter CurrentPendingWriter()
        {
            lock (writerLock) return currentCommand == "cpm" || currentCommand == "cpm(orphaned)" ? currentWriter : null;
        }

        // True while a watchdog reset is unanswered; after 90s the barrier is abandoned
        // (which does not mean the device was reset).
        static bool WatchdogResetBlocking()
        {
            if (activeWatchdogResetGen == 0) return false;
            double age = (DateTime.Now - watchdogResetSince).TotalSeconds;
            // This is the same 90s as PendingCommandTimeoutSec, though the two are not linked.
            if (age < 90) return true;
            // Clearing the gen here makes any later answer to this reset a no-op.
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] WATCHDOG: reset gen={activeWatchdogResetGen} 无应答 {age:F0}s,放弃屏障、恢复放行(不代表设备已复位)");
            activeWatchdogResetGen = 0;
            return false;
        }

        static bool TryAcquireWriter(StreamWriter writer, string cmdName)
        {
            int resetGen = 0;
            string staleCmd = null;
            int staleAgeSec = 0;
            lock (writerLock)
            {
                // While a watchdog reset is unanswered, every command is refused Busy, even when
                // the slot is empty.
                if (WatchdogResetBlocking()) return false;
                if (ReferenceEquals(currentWriter, OrphanedCpmSink))
                {
                    double age = (DateTime.Now - currentWriterSetTime).TotalSeconds;
                    // The client is refused, not queued. A retry after the drain period frees the
                    // slot.
                    if (age < OrphanedCpmDrainSec) return false;     // orphaned cpm cancel still draining; let the new client retry
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] orphaned cpm got no reader answer in {age:F0}s, slot freed for '{cmdName}'");
                    currentWriter = null;
                    currentCommand = null;
                }
                if (currentWriter != null)
                {
                    double age = (DateTime.Now - currentWriterSetTime).TotalSeconds;
                    // A fresh claim by someone else means Busy. The claim is refused without
                    // waiting.
                    if (age < PendingCommandTimeoutSec) return false;
                    // Stale claim with no reader callback: force-clear it and reset the
                    // device; the new caller is answered Busy until the reset answers.
                    staleCmd = currentCommand;
                    staleAgeSec = (int)age;
                    currentWriter = null;
                    currentCommand = null;
                    // The gen only goes up, so an answer to an older reset can never clear a newer
                    // barrier.
                    resetGen = ++watchdogResetGen;
                    activeWatchdogResetGen = resetGen;
                    watchdogResetSince = DateTime.Now;
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] WATCHDOG: pending '{staleCmd}' got no reader callback for {age:F0}s, force-clearing and resetting device (gen={resetGen}); '{cmdName}' answered Busy until the reset answers");
                }
                else
                {
                    currentWriter = writer;
                    currentCommand = cmdName;
                    currentWriterSetTime = DateTime.Now;
                }
            }
            // The broadcast and the task start are kept outside writerLock, so a slow client
            // socket cannot stall other lock holders.
            if (resetGen == 0) return true;
            BroadcastStatus("{\"ev\":\"watchdog\",\"cmd\":\"" + staleCmd + "\",\"ageSec\":" + staleAgeSec + "}");
            Task.Run(() => RunWatchdogReset(resetGen));
            // The caller that set off the watchdog is still answered Busy. It has to retry after
            // the reset answers.
            return false;
        }

        static void RunWatchdogReset(int gen)
        {
            lock (writerLock)
            {
                if (activeWatchdogResetGen != gen)
                {
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] WATCHDOG: reset gen={gen} no longer active, skipped");
                    return;
                }
                double dispatchAge = (DateTime.Now - watchdogResetSince).TotalSeconds;
                if (dispatchAge >= WatchdogResetDispatchMaxAgeSec)
                {
                    // This task started too late — sending the reset now could stack a
                    // second reset onto the device. Lift the barrier instead.
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] WATCHDOG: reset gen={gen} dispatch delayed {dispatchAge:F0}s, skipped and barrier lifted (device NOT reset)");
                    activeWatchdogResetGen = 0;
                    return;
                }
            }
            try
            {
                // The callback closes over gen, so only this reset's answer can lift this barrier.
                RUAReader.resetDevice(json => OnWatchdogResetResponse(gen, json));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] WATCHDOG resetDevice gen={gen} failed: {ex.Message}");
                // If resetDevice throws, no answer will ever come, so the barrier is lifted now
                // instead of after 90s.
                lock (writerLock) { if (activeWatchdogResetGen == gen) activeWatchdogResetGen = 0; }
            }
        }

        static void OnWatchdogResetResponse(int gen, string json)
        {
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] WATCHDOG reset gen={gen} response: {json}");
            lock (writerLock)
            {
                if (activeWatchdogResetGen == gen) activeWatchdogResetGen = 0;
            }
        }

        static void ReleaseWriterIfOwned(StreamWriter writer, string reason)
        {
            lock (writerLock)
            {
                // Release is by reference, so an exception or late cleanup cannot free a slot
                // another client has since claimed.
                if (ReferenceEquals(currentWriter, writer))
                {
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] pending '{currentCommand}' released: {reason}");
                    currentWriter = null;
                    currentCommand = null;
                }
            }
        }

        // A disconnecting client frees its pending command; a pending cpm is instead
        // parked on OrphanedCpmSink and abandoned on the reader.
        static void ReleaseDisconnectedClient(StreamWriter writer)
        {
            long cpmGen;
            lock (writerLock)
            {
                if (!ReferenceEquals(currentWriter, writer)) return;
                // Any command other than cpm is simply dropped. A cpm may still be waiting for a
                // card, so the reader has to be told to stop.
                if (currentCommand != "cpm")
                {
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] pending '{currentCommand}' released: client disconnected");
                    currentWriter = null;
                    currentCommand = null;
                    return;
                }
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] pending 'cpm' orphaned: client disconnected, cancelling it on the reader");
                // Parking the sink keeps new commands out until the reader answers the abandon or
                // OrphanedCpmDrainSec has passed.
                currentWriter = OrphanedCpmSink;
                currentCommand = "cpm(orphaned)";
                currentWriterSetTime = DateTime.Now;
                // The cpm generation is read under the lock, so the abandon targets the payment
                // this client started and not a later one.
                cpmGen = RUAReader.CurrentCpmGeneration();
            }
            Task.Run(() =>
            {
                try
                {
                    var outcome = RUAReader.abandonCollectPaymentMethod(cpmGen);
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] orphaned cpm: {outcome}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] orphaned cpm cancel threw: {ex.Message}");
                    // Only an exception frees the slot at once. Otherwise the reader's answer,
                    // through TakePendingWriter, or the drain timeout frees it.
                    ReleaseWriterIfOwned(OrphanedCpmSink, "orphaned cpm cancel failed");
                }
            });
        }

        // Run an SDK call off the client thread; if it throws, free the claim and
        // answer the client with an Exception error.
        static void RunReaderCall(string cmdName, StreamWriter writer, Action call)
        {
            Task.Run(() =>
            {
                try
                {
                    call();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {cmdName} SDK call threw: {ex.Message}");
                    // Release happens before the error reply, so the client can retry as soon as
                    // it reads the reply.
                    ReleaseWriterIfOwned(writer, cmdName + " SDK exception");
                    try { lock (ioLock) writer.WriteLine(cmdName + "{\"ErrorCode\": \"Exception\"}\r\r\n"); }
                    catch (Exception) { /* client gone */ }
                }
            });
        }

        // Every 60s: poll the battery while connected, try to reconnect while not.
        // Skipped while a command or watchdog reset is in flight.
        static void OnBatteryHeartbeatTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (writerLock)
                {
                    // The same gate as LiveReaderOperationBlocks, written inline. Polling during a
                    // command would compete with it for the reader.
                    if (currentWriter != null && (DateTime.Now - currentWriterSetTime).TotalSeconds < PendingCommandTimeoutSec) return;
                    if (WatchdogResetBlocking()) return;
                }
                bool disconnected;
                bool justDisconnected = false;
                lock (readerHealthLock)
                {
                    readerHealthKnown = true;
                    disconnected = RUAReader.deviceInfoData == null;
                    if (disconnected && lastKnownConnected)
                    {
                        lastKnownConnected = false;
                        disconnectedTicks = 0;
                        justDisconnected = true;
                        BroadcastStatus("{\"ev\":\"disconnected\"" + ReaderErrorField() + "}");
                    }
                }
                // The Try* calls return false when the session queue is busy; that tick is then
                // skipped.
                bool started = disconnected ? RUAReader.TryStartUsb() : RUAReader.TryGetBatteryInfo();
                if (!started)
                {
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] heartbeat: session busy, skipped ({(disconnected ? "reconnect" : "battery")})");
                    return;
                }
                if (disconnected)
                {
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] heartbeat: reader disconnected, attempting reconnect (startUsb)");
                    if (!justDisconnected)
                    {
                        lock (readerHealthLock)
                        {
                            // One tick is 60s, so the count also stands for minutes. The event
                            // goes out every 5th failed reconnect, about every 5 minutes.
                            if (!lastKnownConnected && ++disconnectedTicks % 5 == 0)
                                BroadcastStatus("{\"ev\":\"stillDisconnected\",\"minutes\":" + disconnectedTicks + ReaderErrorField() + "}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Battery heartbeat error: {ex.Message}");
            }
        }

        static string QuoteIfNeeded(string s)
        {
            // Arguments with whitespace are quoted so the relaunched process sees the same argv.
            // Arguments already quoted are passed through.
            if (!s.Any(char.IsWhiteSpace) || (s.StartsWith("\"") && s.EndsWith("\""))) return s;
            return $"\"{s}\"";
        }

        static void DumpEventProperties(ManagementBaseObject eventObj)
        {
            try
            {
                foreach (PropertyData prop in eventObj.Properties)
                {
                    ManagementBaseObject inner = prop.Value as ManagementBaseObject;
                    if (inner != null)
                    {
                        Console.WriteLine($"  {prop.Name}:");
                        foreach (PropertyData innerProp in inner.Properties)
                            Console.WriteLine($"    {innerProp.Name} = {innerProp.Value}");
                        continue;
                    }
                    Console.WriteLine($"  {prop.Name} = {prop.Value}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error dumping event: " + ex.Message);
            }
        }

        static void OnReaderUsbRemoved()
        {
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Reader USB device removed!");
            lock (readerHealthLock)
            {
                readerHealthKnown = true;
                RUAReader.deviceInfoData = null;
                lastKnownConnected = false;
                disconnectedTicks = 0;
                BroadcastStatus("{\"ev\":\"usbRemoved\"}");
            }
            // Unlike invalidation, removal never reconnects here. The insert watcher or the
            // heartbeat starts the next session.
            RUAReader.BumpSessionGen();
            RUAReader.ResetInitFastRetries();
            melmelor.Device dev = RUAReader.TakeSessionForTeardown();
            RUAReader.PostSessionJob("usb removed", () => RUAReader.TeardownNativeSession("usb removed", dev));
        }

        static void OnReaderUsbInserted()
        {
            DateTime insertedAt = DateTime.Now;
            Console.WriteLine($"[{insertedAt:yyyy-MM-dd HH:mm:ss}] Reader USB device inserted!");
            // Clients hear every insert event, but only the first one in 10 seconds starts a
            // reconnect.
            BroadcastStatus("{\"ev\":\"usbInserted\"}");
            lock (insertDebounceLock)
            {
                if ((DateTime.Now - lastInsertReconnect).TotalSeconds < 10) return;
                lastInsertReconnect = DateTime.Now;
            }
            Task.Run(() =>
            {
                try
                {
                    // The 2s wait gives the device time to finish enumerating before it is opened.
                    Thread.Sleep(UsbInsertSettleMs);
                    ReconnectAfterUsbInsert(insertedAt);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] USB insert reconnect failed: {ex.Message}");
                }
            });
        }

        static void ReconnectAfterUsbInsert(DateTime insertedAt)
        {
            // A session cached from before this insert means the removal event was missed. The old
            // handle is stale and has to be torn down first.
            if (RUAReader.deviceInfoData != null && RUAReader.DeviceInfoSetAt < insertedAt)
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] USB insert while a session from before the insert is still cached (usbRemoved missed): invalidating + reconnect");
                InvalidateReaderSession(MissedRemovalReason);
                return;
            }
            if (RUAReader.deviceInfoData == null)
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] USB insert: attempting reconnect (startUsb)");
                RUAReader.startUsb();
            }
        }

        static void Main(string[] args)
        {
            RUAReader.ConfigureProvisioningFromArgs(args);
            string serialPortName = null;
            bool noConsole = false;
            bool anyIp = false;
            string cid = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--noconsole") noConsole = true;
                else if (args[i] == "--anyip") anyIp = true;
                else if (args[i] == "--cid" && i + 1 < args.Length) cid = args[++i];
                else if (serialPortName == null && !args[i].StartsWith("--")) serialPortName = args[i];
            }

            if (string.Equals(cid, "selftest", StringComparison.OrdinalIgnoreCase))
            {
                // The self-test runs before the relaunch and logging setup, and exits with its
                // result.
                Environment.Exit(CidSelfTest.Run());
                return;
            }

            if (noConsole)
            {
                // Relaunch ourselves without a console window.
                var forwardedArgs = args.Where(a => !string.Equals(a, "--noconsole", StringComparison.OrdinalIgnoreCase));
                string exePath = Process.GetCurrentProcess().MainModule.FileName;
                // Under Mono the process is the runtime itself, so the program is handed to it again.
                string programArg = Type.GetType("Mono.Runtime") != null ? QuoteIfNeeded(System.Reflection.Assembly.GetEntryAssembly().Location) + " " : "";
                Process.Start(new ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = programArg + string.Join(" ", forwardedArgs.Select(QuoteIfNeeded)),
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });
                // The parent exits at once. Its child keeps running with redirected streams that
                // nobody reads.
                Environment.Exit(0);
                return;
            }

            DailyFileWriter logFile = new DailyFileWriter();
            Console.SetOut(new TeeWriter(Console.Out, logFile));
            Console.SetError(new TeeWriter(Console.Error, logFile));

            if (serialPortName != null)
            {
                // Everything written to the console is also mirrored to this serial port at 115200
                // baud.
                SerialPort port = new SerialPort(serialPortName, 115200);
                port.Open();
                StreamWriter portWriter = new StreamWriter(port.BaseStream) { AutoFlush = true };
                Console.SetOut(new TeeWriter(Console.Out, portWriter));
                Console.SetError(new TeeWriter(Console.Error, portWriter));
            }

            // Loopback is the default. --anyip exposes payment commands to the network.
            TcpListener listener = new TcpListener(anyIp ? IPAddress.Any : IPAddress.Loopback, 15678);
            listener.Start();
            string scope = anyIp ? "any IP" : "localhost only";
            Console.WriteLine($"RUA_Server started on port 15678, accepting connections from {scope}...");

            // Backslashes are doubled twice: once for C# and once for WQL LIKE, which leaves one
            // literal backslash in the match.
            string deviceIdPattern = "USB\\\\VID_26F1&PID_56B0%";
            ManagementEventWatcher insertWatcher = new ManagementEventWatcher(new WqlEventQuery(
                "SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity' " +
                $"AND TargetInstance.PNPDeviceID LIKE '{deviceIdPattern}'"));
            insertWatcher.EventArrived += (s, e) => OnReaderUsbInserted();
            insertWatcher.Start();
            ManagementEventWatcher removeWatcher = new ManagementEventWatcher(new WqlEventQuery(
                "SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity' " +
                $"AND TargetInstance.PNPDeviceID LIKE '{deviceIdPattern}'"));
            removeWatcher.EventArrived += (s, e) => OnReaderUsbRemoved();
            removeWatcher.Start();

            // The callbacks are set up before startUsb, so the first connect result reaches
            // OnUsbConnectedCB.
            RUAReader.init();
            RUAReader.onSessionLost = InvalidateReaderSession;
            RUAReader.onTeardownHung = OnTeardownHung;
            RUAReader.SetOnUsbConnectedWithDeviceInfo(new OnUsbConnectedDelegate(OnUsbConnectedCB));
            RUAReader.SetOnGotCardData(new OnGotCardDataDelegate(OnGotCardDataCB));
            RUAReader.onCardProgress = OnCardProgressForClients;
            RUAReader.startUsb();
            RUAReader.onBatteryJson = OnBatteryJsonForCloud;

            batteryHeartbeatTimer = new System.Timers.Timer(60000);
            batteryHeartbeatTimer.Elapsed += OnBatteryHeartbeatTimer;
            batteryHeartbeatTimer.AutoReset = true;
            batteryHeartbeatTimer.Enabled = true;
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Battery heartbeat timer started (60 second interval)");

            CidModem.Start(cid, BroadcastStatus, 3520);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{client.Client.RemoteEndPoint}] New client connected");
                ThreadPool.QueueUserWorkItem(HandleClient, client);
            }
        }

        static bool IsBeepFlag(string v)
        {
            return v == "0" || v == "1";
        }

        static void HandleClient(object obj)
        {
            TcpClient client = (TcpClient)obj;
            string clientEndPoint = client.Client.RemoteEndPoint.ToString();
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{clientEndPoint}] Started handling client");
            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            lock (connectedClients) connectedClients.Add(writer);
            // The snapshot is sent before any command is read, so a client that connects late
            // learns the reader state at once.
            SendReaderHealthSnapshot(writer, clientEndPoint);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0) continue;
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{clientEndPoint}] Received: {line}");
                    string[] parts = line.Split(' ');

                    if (parts[0] == "startusb")
                    {
                        // The state is resent on each startusb, so the client has it even if the
                        // request is refused Busy.
                        SendReaderHealthSnapshot(writer, clientEndPoint);
                        if (!TryAcquireWriter(writer, "startusb"))
                        {
                            lock (ioLock) writer.WriteLine("startusb{\"ErrorCode\": \"Busy\"}\r\r\n");
                            continue;
                        }
                        RunReaderCall("startusb", writer, () => RUAReader.startUsb());
                    }
                    else if (parts[0] == "cpm" && (parts.Length == 3 || parts.Length == 4))
                    {
                        if (!TryAcquireWriter(writer, "cpm"))
                        {
                            lock (ioLock) writer.WriteLine("cpm{\"ErrorCode\": \"Busy\"}\r\r\n");
                            continue;
                        }
                        // A bad number throws to the outer catch, which ends this client's
                        // connection. The claim has already been taken by then, and the finally
                        // releases it.
                        uint param1 = (uint)int.Parse(parts[1]);
                        uint param2 = (uint)int.Parse(parts[2]);
                        bool fastContactless = parts.Length == 4 && parts[3] == "1";
                        // This runs synchronously before the SDK call is queued, presumably so
                        // CurrentCpmGeneration already shows this payment when a cancel arrives.
                        RUAReader.beginCollectPaymentMethod();
                        RunReaderCall("cpm", writer, () => RUAReader.collectPaymentMethod(param1, param2, fastContactless));
                    }
                    else if (parts[0] == "configurebeep")
                    {
                        if (parts.Length == 4 && IsBeepFlag(parts[1]) && IsBeepFlag(parts[2]) && IsBeepFlag(parts[3]))
                        {
                            RUAReader.setBeepConfig(parts[1] == "1", parts[2] == "1", parts[3] == "1");
                            lock (ioLock) writer.WriteLine("configurebeep{\"ResponseCode\": \"Success\"}\r\r\n");
                        }
                        else
                        {
                            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{clientEndPoint}] configurebeep: expected exactly 3 flags in {{0,1}}, got \"{line}\" — ignored");
                            lock (ioLock) writer.WriteLine("configurebeep{\"ErrorCode\": \"InvalidParameters\"}\r\r\n");
                        }
                    }
                    else if (parts[0] == "cancelcpm")
                    {
                        bool anyPending;
                        bool ownsPending;
                        long cpmGen;
                        lock (writerLock)
                        {
                            anyPending = currentWriter != null;
                            ownsPending = ReferenceEquals(currentWriter, writer);
                            cpmGen = RUAReader.CurrentCpmGeneration();
                        }
                        // With nothing pending, cancelcpm gets no reply.
                        if (anyPending)
                        {
                            if (ownsPending)
                                RunReaderCall("cancelcpm", writer, () => RUAReader.cancelCollectPaymentMethod(cpmGen));
                            else
                                lock (ioLock) writer.WriteLine("cancelcpm{\"ErrorCode\": \"Busy\"}\r\r\n");
                        }
                    }
                    else if (parts[0] == "resetdevice")
                    {
                        // This bypasses the writer slot and the watchdog barrier, and its result
                        // is only logged. Only an exception is sent back to the client.
                        Task.Run(() =>
                        {
                            try
                            {
                                RUAReader.resetDevice(json => Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] manual resetdevice response: {json}"));
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] resetdevice SDK call threw: {ex.Message}");
                                try { lock (ioLock) writer.WriteLine("resetdevice{\"ErrorCode\": \"Exception\"}\r\r\n"); }
                                catch (Exception) { /* client gone */ }
                            }
                        });
                    }
                    else if (parts[0] == "operationA")
                    {
                        Console.WriteLine("Operation A executed.");
                    }
                    else if (parts[0] == "operationB" && parts.Length >= 3)
                    {
                        string p1 = parts[1];
                        string p2 = parts[2];
                        string result = PerformOperationB(p1, p2);
                        Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{clientEndPoint}] Sent result: {result}");
                        lock (ioLock) writer.WriteLine(result + "\r\r\n");
                    }
                    else
                    {
                        Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{clientEndPoint}] Sent error: Unknown command");
                        lock (ioLock) writer.WriteLine("ERROR: Unknown command\r\r\n");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{clientEndPoint}] Client error: {ex.Message}");
            }
            finally
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{clientEndPoint}] Client disconnected");
                lock (connectedClients) connectedClients.Remove(writer);
                // The client is removed from the broadcast list first, so no status write reaches
                // a writer whose slot is being released.
                ReleaseDisconnectedClient(writer);
                client.Close();
            }
        }

        static string PerformOperationB(string p1, string p2)
        {
            Thread.Sleep(500);
            return "Result from operationB: " + p1 + " + " + p2 + " = " + p1 + p2;
        }

        // Writes every line to two writers (console + log file / serial port).
        class TeeWriter : TextWriter
        {
            private readonly TextWriter first;
            private readonly TextWriter second;

            public TeeWriter(TextWriter first, TextWriter second)
            {
                this.first = first;
                this.second = second;
            }

            public override Encoding Encoding
            {
                // The first writer's encoding is reported. Characters reach both writers
                // unchanged.
                get { return first.Encoding; }
            }

            public override void WriteLine(string value)
            {
                // The second writer is written only after the first returns. A console that nobody
                // reads any more (the --noconsole relaunch under Mono) fails the write; the second
                // writer still gets the line.
                try { first.WriteLine(value); } catch (IOException) { }
                second.WriteLine(value);
            }

            public override void Write(char value)
            {
                try { first.Write(value); } catch (IOException) { }
                second.Write(value);
            }
        }

        // Appends to rua_server_<date>.log beside the executable, switching file at midnight.
        class DailyFileWriter : TextWriter
        {
            private StreamWriter writer;
            private string curDate;

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            private void Ensure()
            {
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                // The date is checked on every write, so the first line after midnight opens the
                // new file.
                if (writer == null || today != curDate)
                {
                    if (writer != null)
                    {
                        try { writer.Dispose(); }
                        catch (Exception) { }
                    }
                    curDate = today;
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rua_server_" + today + ".log");
                    // FileShare.ReadWrite lets the log be read or tailed while it is being
                    // written. Append keeps lines from earlier runs on the same day.
                    writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8) { AutoFlush = true };
                }
            }

            public override void WriteLine(string value)
            {
                try
                {
                    Ensure();
                    writer.WriteLine(value);
                }
                catch (Exception) { }
            }

            public override void Write(char value)
            {
                try
                {
                    Ensure();
                    writer.Write(value);
                }
                catch (Exception) { }
            }
        }
    }
}
