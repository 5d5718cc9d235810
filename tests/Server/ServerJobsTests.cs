using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests.Server
{
    /// <summary>
    /// Each job of the program, through one running rua_server.exe (mono) and TCP clients on
    /// 127.0.0.1:15678.
    /// </summary>
    [Collection("rua_server")]
    public class ServerJobsTests : IClassFixture<ServerProcess>
    {
        private readonly ServerProcess server;

        /// <summary>
        /// xUnit builds one ServerProcess for the whole class, so every test shares the same
        /// server, its command slot and its log. A test that leaves a command pending can make a
        /// later one see Busy.
        /// </summary>
        public ServerJobsTests(ServerProcess server)
        {
            this.server = server;
        }

        [Fact]
        public void A_new_client_gets_the_reader_health_snapshot_first()
        {
            using (ServerClient c = new ServerClient())
            {
                // Anchored at both ends, so this line must be the very first thing a client gets.
                // The "snapshot":true field tells it apart from the later connected event of a
                // reconnect.
                Assert.Matches("^status\\{\"ev\":\"connected\",\"snapshot\":true,\"serial\":\"[0-9A-F]+\"\\}$", c.ReadLine());
            }
        }

        [Fact]
        public void Startusb_answers_the_device_info_of_the_open_session()
        {
            using (ServerClient c = new ServerClient())
            {
                c.Send("startusb");
                string reply = c.ReadUntil("OnUsbConnectedCB");
                Assert.StartsWith("OnUsbConnectedCB{", reply);
                Assert.Matches("\"InterfaceDeviceSerialNumber\":\"[0-9A-F]+\"", reply);
            }
        }

        /// <summary>
        /// The amount selects which card chain runs. Each row gives the expected response type, the
        /// progress message that comes first, and a step the final payload must contain; only the
        /// quick-chip row ends on "Serial".
        /// </summary>
        [Theory]
        [InlineData(100, "CONTACT_AMOUNT_DOL", "CardInserted", "\"EMVTransactionStop\"")]
        [InlineData(101, "CONTACTLESS_ONLINE_DOL", "TapDetected", "\"EMVTransactionStop\"")]
        [InlineData(102, "MAGNETIC_CARD_DATA", "SwipeDetected", "\"EMVTransactionStop\"")]
        [InlineData(103, "CONTACT_QUICK_CHIP_RESPONSE_DOL", "CardInserted", "\"Serial\"")]
        public void Cpm_answers_the_card_data_of_the_chain_with_progress_events(int amount, string cardType, string progress, string lastStep)
        {
            using (ServerClient c = new ServerClient())
            {
                c.Send("cpm 0 " + amount);
                // The progress event has to arrive before the card data, which is read next.
                c.ReadUntil("\"ev\":\"cardProgress\",\"message\":\"" + progress + "\"");
                // The card data comes only after the whole chain, so it gets the longer 15000
                // wait.
                string reply = c.ReadUntil("OnGotCardDataCB", 15000);
                Assert.Contains("\"ResponseType\":\"" + cardType + "\"", reply);
                Assert.Contains(lastStep, reply);
                // The JSON starts right after the callback name.
                Newtonsoft.Json.Linq.JObject payload = Newtonsoft.Json.Linq.JObject.Parse(reply.Substring("OnGotCardDataCB".Length));
                // Every RawTags anywhere in the payload must be a JSON object, not a string that
                // holds JSON.
                Assert.All(payload.SelectTokens("$..RawTags"), t => Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Object, t.Type));
            }
        }

        [Fact]
        public void Fast_contactless_cpm_answers_early_then_sends_the_cleanup()
        {
            using (ServerClient c = new ServerClient())
            {
                // The trailing 1 asks for the fast contactless path.
                c.Send("cpm 0 105 1");
                string early = c.ReadUntil("OnGotCardDataCB", 15000);
                // The early answer goes out after the transaction starts, before it stops; the
                // stop arrives only in the separate cleanup line.
                Assert.StartsWith("OnGotCardDataCB{\"ContactlessFastReturn\":true,", early);
                Assert.Contains("\"EMVStartTransaction\"", early);
                string cleanup = c.ReadUntil("contactlessCleanup");
                Assert.StartsWith("contactlessCleanup{\"ContactlessFastCleanup\":true,", cleanup);
                Assert.Contains("\"EMVTransactionStop\"", cleanup);
            }
        }

        [Fact]
        public void Cancelcpm_ends_a_cpm_that_waits_for_the_card()
        {
            using (ServerClient c = new ServerClient())
            {
                c.Send("cpm 0 100");
                // The cancel is sent only once the reader asks for the card, so the cpm is really
                // waiting.
                c.ReadUntil("PleaseInsertCard");
                c.Send("cancelcpm");
                // A cancelled cpm still answers through OnGotCardDataCB, with an error code
                // instead of card data.
                Assert.Contains("\"ErrorCode\":\"CommandCancelled\"", c.ReadUntil("OnGotCardDataCB"));
            }
        }

        [Fact]
        public void A_second_client_is_refused_busy_while_a_command_is_pending()
        {
            using (ServerClient a = new ServerClient())
            using (ServerClient b = new ServerClient())
            {
                a.Send("cpm 0 100");
                // Waiting for this makes sure a's cpm holds the slot before b asks.
                a.ReadUntil("PleaseInsertCard");
                b.Send("startusb");
                Assert.Equal("startusb{\"ErrorCode\": \"Busy\"}", b.ReadUntil("startusb"));
                // Lets a's cpm finish, so the shared server has a free slot for the next test.
                a.ReadUntil("OnGotCardDataCB", 15000);
            }
        }

        [Fact]
        public void A_cpm_whose_client_disconnects_is_abandoned_on_the_reader_and_frees_the_slot()
        {
            using (ServerClient a = new ServerClient())
            {
                a.Send("cpm 0 100");
                a.ReadUntil("PleaseInsertCard");
            }
            // Disposing the client while its cpm waits orphans the cpm, and the server sends the
            // reader a cancel.
            ServerProcess.WaitFor(() => server.Log().Contains("orphaned cpm: CancelSent"), 5000, "the abandon");
            // The reader's answer to the cancel frees the slot well before the 15 s drain.
            using (ServerClient b = new ServerClient())
            {
                Stopwatch sw = Stopwatch.StartNew();
                string reply = null;
                // Busy refusals are expected at first, so startusb is retried for up to 10 s.
                while (sw.ElapsedMilliseconds < 10000 && !(reply ?? "").StartsWith("OnUsbConnectedCB{"))
                {
                    Thread.Sleep(200);
                    b.Send("startusb");
                    // Other lines, such as events, are skipped. Only device info or a startusb
                    // refusal ends one attempt.
                    while (!(reply = b.ReadLine()).StartsWith("OnUsbConnectedCB{") && !reply.StartsWith("startusb{")) { }
                }
                Assert.StartsWith("OnUsbConnectedCB{", reply);
            }
        }

        [Fact]
        public void Configurebeep_accepts_three_flags_and_the_reader_gets_them()
        {
            using (ServerClient c = new ServerClient())
            {
                c.Send("configurebeep 1 0 1");
                Assert.Equal("configurebeep{\"ResponseCode\": \"Success\"}", c.ReadUntil("configurebeep"));
                c.Send("configurebeep 2");
                Assert.Equal("configurebeep{\"ErrorCode\": \"InvalidParameters\"}", c.ReadUntil("configurebeep"));
            }
            // The beep flags show up in the reader's own log file, not in the server log.
            ServerProcess.WaitFor(() => server.Log("exampleLog.txt").Contains("ReadMagneticCardBeep=Off,RemoveCardBeep=On,EMVStartTransactionBeep=Off"), 5000, "the beep configuration");
        }

        [Fact]
        public void Resetdevice_answer_is_logged()
        {
            using (ServerClient c = new ServerClient())
            {
                c.Send("resetdevice");
                // The reset answer is not sent to the client; it is only written to the log.
                ServerProcess.WaitFor(() => server.Log().Contains("manual resetdevice response: {\"ResetDevice\":{\"Command\":\"ResetDevice\",\"ResponseCode\":\"Success\""), 5000, "the reset answer");
            }
        }

        [Fact]
        public void OperationA_is_logged_operationB_answers_and_an_unknown_command_is_refused()
        {
            using (ServerClient c = new ServerClient())
            {
                // operationA sends nothing back; its log line is checked at the end.
                c.Send("operationA");
                c.Send("operationB a b");
                Assert.Equal("Result from operationB: a + b = ab", c.ReadUntil("Result"));
                // cpm with a single argument is not accepted, so it falls through to the
                // unknown-command reply.
                c.Send("cpm 1");
                Assert.Equal("ERROR: Unknown command", c.ReadUntil("ERROR"));
            }
            ServerProcess.WaitFor(() => server.Log().Contains("Operation A executed."), 5000, "operationA");
        }

        [Fact]
        public void Unplugging_and_plugging_the_reader_reports_both_and_reconnects()
        {
            using (ServerClient c = new ServerClient())
            {
                // Consumes the first-connect snapshot so it can't be taken for the reconnect
                // status read below.
                c.ReadLine();
                server.UnplugReader();
                c.ReadUntil("{\"ev\":\"usbRemoved\"}");
                // Each watcher polls on its own every 2 s (WITHIN 2); a reader that is back before the
                // insert watcher's next poll is never seen gone, so no insert would come.
                Thread.Sleep(3000);
                server.PlugReader();
                c.ReadUntil("{\"ev\":\"usbInserted\"}");
                // Unlike the first line, the reconnect status has no snapshot field.
                Assert.Matches("^status\\{\"ev\":\"connected\",\"serial\":\"[0-9A-F]+\"\\}$", c.ReadUntil("\"ev\":\"connected\""));
            }
        }

        [Fact]
        public void The_heartbeat_sends_the_battery_event_and_the_daily_log_fills()
        {
            Assert.Contains("RUA_Server started on port 15678", server.Log());
            // The heartbeat first beats 60 s after the start.
            int wait = (int)(server.StartedAt.AddSeconds(75) - DateTime.Now).TotalMilliseconds;
            ServerProcess.WaitFor(() => server.Log().Contains("{\"ev\":\"battery\",\"data\":{\"Command\":\"GetBatteryInfo\",\"ResponseCode\":\"Success\""), Math.Max(wait, 1000), "the battery event");
            Assert.Matches("\"BatteryInfoStatus\":\"\\w+\",.*\"BatteryInfoCapacity\":\"\\d+\"", server.Log());
        }
    }
}
