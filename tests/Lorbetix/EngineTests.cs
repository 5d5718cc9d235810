using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xunit;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The BBDevice engine (AudioHost) as the facade drives it, against the usb_hid stand-in and the
    /// simulated reader behind it.
    /// </summary>
    [Collection("UsbHid")]
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own recorder and host.
        /// The constructor connects them and Dispose ends the link.
        /// </summary>
        private readonly Recorder events = new Recorder();
        private readonly AudioHost host = new AudioHost();

        public EngineTests()
        {
            // The same pair Facade.GroupTwo gives.
            Environment.SetEnvironmentVariable("LORBETIX_USB_DEVICES",
                StringTable.fns(-1170986364) + ":" + StringTable.fns(-1170986357));
            host.SetDeviceCallbacks(events);
            host.DetectUsbDevice();
            // Each test starts on a connected host. Without a connect event within 5 s, the
            // constructor fails the test.
            Assert.Equal("connected True", events.Next());
        }

        public void Dispose()
        {
            host.Stop();
            host.Disconnect();
        }

        [Fact]
        public void CancelCheckCardDropsTheCard()
        {
            host.CheckCard(new Dictionary<string, object>());
            Assert.Equal("waiting SWIPE_OR_INSERT", events.Next());
            host.CancelCheckCard();
            Assert.Equal("cancelCheckCard True", events.Next());
            // After the cancel, no card result may follow within a second.
            Assert.Equal("nothing", events.Next(1000));
        }

        [Theory]
        [InlineData("000000001234", true, "APPROVED")]
        [InlineData("000000001235", true, "DECLINED")]
        [InlineData("000000001234", false, "CANCELED")]
        public void EmvRunEndsWithTheResultTheAmountGives(string amount, bool confirm, string expected)
        {
            host.StartEmv(new Dictionary<string, object> { { StringTable.fns(-1170988262), amount } });
            Assert.StartsWith("selectApplication ", events.Next());
            host.SelectApplication(1);
            Assert.Equal("onlineProcess", events.Next());
            // Tag 8A, length 2, value "00" in ASCII as the host's answer.
            host.SendOnlineProcessResult("8A023030");
            Assert.Equal("finalConfirm", events.Next());
            host.SendFinalConfirmResult(confirm);
            Assert.Equal("transaction " + expected, events.Next());
            // After the result, one more event carries the amount.
            Assert.Contains(CardReaderController.Parsed(ResourceKeys.LookupText37) + "=" + CardReaderController.Parsed(amount), events.Next());
        }

        internal sealed class Recorder : IDeviceCallbacks
        {
            /// <summary>
            /// Callbacks come from the engine's threads. The blocking collection hands them over in
            /// order to the test thread.
            /// </summary>
            private readonly BlockingCollection<string> seen = new BlockingCollection<string>();

            /// <summary>
            /// Returns "nothing" on timeout instead of throwing, so tests can assert that no event
            /// came. The default wait is 5 s.
            /// </summary>
            internal string Next(int timeoutMs = 5000)
            {
                string item;
                return seen.TryTake(out item, timeoutMs) ? item : "nothing";
            }

            private static string Text(Dictionary<string, string> map)
            {
                // Entries as key=value joined by commas, in the dictionary's enumeration order.
                return string.Join(",", System.Linq.Enumerable.Select(map, e => e.Key + "=" + e.Value));
            }

            /// <summary>
            /// Tests compare against the recorded word, which is not always the callback's name.
            /// onReturnCardInfo and onUsbDisconnected record nothing, so Next never returns them.
            /// </summary>
            public void onLog(LogLevel level, string message) { seen.Add("log " + level); }
            public void onError(ErrorCode error, string message) { seen.Add("error " + error); }
            public void onReturnCardInfo(CardInfo info) { }
            public void onReturnConnectResult(bool success) { seen.Add("connected " + success); }
            public void onUsbDisconnected() { }
            public void onReturnDeviceInfo(Dictionary<string, string> data) { seen.Add("deviceInfo " + Text(data)); }
            public void onReceiveMsgCheckCard(almelor.CheckCardMode mode) { seen.Add("waiting " + mode); }
            public void onReturnCheckCardResult(DataRecord result, Dictionary<string, string> data) { seen.Add("checkCard " + result + " " + Text(data)); }
            public void onCancelCheckCardResult(bool noResponse) { seen.Add("cancelCheckCard " + noResponse); }
            public void onReceiveMsgSelectApplication(List<string> applications, bool flag) { seen.Add("selectApplication " + string.Join("|", applications)); }
            public void onReceiveMsgRequestOnlineProcess() { seen.Add("onlineProcess"); }
            public void onReceiveMsgRequestFinalConfirm() { seen.Add("finalConfirm"); }
            public void onReturnTransactionResult(TransactionData result) { seen.Add("transaction " + result); }
            public void onBatchData(Dictionary<string, string> tlv) { seen.Add("batch " + Text(tlv)); }
            public void onPrintResult(DataBlock result) { seen.Add("print " + result); }
            public void onReturnStatusFlag(bool flag) { seen.Add("here " + flag); }
            public void onReceiveMsgSleep() { seen.Add("powerDown"); }
            public void onStandbyEntered() { seen.Add("standby"); }
            public void onDeviceReset(bool success, global::Lorbetix.ValsaVel.ClassicDesktop.DeviceResetReason reason) { seen.Add("reset " + success); }
            public void onReceiveMsgProgress(ProgressInfo info, int value) { seen.Add("account " + info + " " + value); }
            public void onReturnEnableResult(bool success) { seen.Add("enable " + success); }
            public void onReturnDisableResult(bool success) { seen.Add("disable " + success); }
            public void onReturnFlagText(bool success, string message) { seen.Add("displayString " + success); }
            public void onReturnSetDimmerTimeResult(bool success, string message) { seen.Add("led " + success); }
            public void onReturnSettings(Dictionary<string, string> data) { seen.Add("status " + Text(data)); }
            public void onReturnPinEntryResult(ErrorKind result, Dictionary<string, string> data) { seen.Add("pin " + result); }
            public void onReceiveMsgProcessCardResult(bool success, Dictionary<string, string> data) { seen.Add("encrypted " + success); }
            public void onReturnInjectSessionKeyResult(bool success, string type) { seen.Add("sessionKey " + success); }
            public void onReturnPowerOnIccResult(bool success, Dictionary<string, string> data) { seen.Add("iccOn " + success); }
            public void onReturnPowerOffIccResult(bool success) { seen.Add("iccOff " + success); }
            public void onLogServerURLResult(bool success, Dictionary<string, string> data) { seen.Add("apdu " + success); }
            public void onReturnStatus(StatusCode status, Dictionary<string, object> data) { seen.Add("nfc " + status); }
            public void onReturnUpdateTerminalSettingResult(StatusInfo status, string value) { seen.Add("readSetting " + status + " " + value); }
            public void onReturnEncryptDataResult(Dictionary<string, ErrorCode> refused) { seen.Add("updateSettings " + refused.Count); }
            /// <summary>
            /// The overloads record different words, so tests can tell which one the engine called.
            /// </summary>
            public void onReturnTerminalData(Dictionary<string, ErrorCode> refused) { seen.Add("updateAid " + refused.Count); }
            public void onReturnTerminalData(Dictionary<string, object> data) { seen.Add("readAid " + data.Count); }
            public void onArqcResult(bool success, Dictionary<string, ErrorCode> refused) { seen.Add("updateGprs " + success); }
            public void onArqcResult(bool success, Dictionary<string, object> data) { seen.Add("readGprs " + success); }
            public void onDiagnosticInfoResult(bool success, Dictionary<string, ErrorCode> refused) { seen.Add("updateWiFi " + success); }
            public void onDiagnosticInfoResult(bool success, Dictionary<string, object> data) { seen.Add("readWiFi " + success); }
            public void onReturnCapk(CapkRecord capk) { seen.Add("capk " + capk.Rid); }
            public void onReturnCapk(List<CapkRecord> capks) { seen.Add("capks " + capks.Count); }
            public void onReturnSetMasterKeyResult(bool success, string data) { seen.Add("cardData " + success); }
            public void onReceiveMsgFlag(string number, bool success) { seen.Add("cardNumber " + success); }
            public void onReturnKeys(bool success, Dictionary<string, string> data) { seen.Add("nfcExchange " + success); }
            public void onComplete() { seen.Add("session"); }
            public void onReturnConfirmAmountResult(bool isApprove) { seen.Add("amountConfirmed " + isApprove); }
            public void onReturnModeFlag(bool success) { seen.Add("updateCapk " + success); }
            public void onReceiveMsgInfo(string location) { seen.Add("capkLocation " + location); }
        }
    }
}
