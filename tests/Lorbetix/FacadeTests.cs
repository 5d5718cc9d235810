using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using global::Lorbetix.BBDevice.ClassicDesktop;
using global::Lorbetix.ValsaVel.ClassicDesktop;
using SimulatedReaders;
using Xunit;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The public BBDeviceController and its listener, against the simulated reader on one of the
    /// routes: "usb1" (a USB group-1 reader, the wisepad engine), "usb2" (group 2, the emvswipe
    /// engine through the host), "both" (a reader of each group plugged in), "tlv" (a group-1 reader of the TLV protocol only, handed to the
    /// session manager), "bt" (a socat pty with the reader on its other end) or "audio" (the jack,
    /// the emvswipe engine's own session). Each test ends the link it started.
    /// </summary>
    public abstract class Facade : IDisposable
    {
        /// <summary>
        /// The listener records the calls on its proxy, and Expect waits for them.
        /// </summary>
        internal readonly Listener<ValsaVelControllerListener> listener = new Listener<ValsaVelControllerListener>();
        internal readonly BBDeviceController controller;
        private readonly string pty = Path.Combine(Path.GetTempPath(), "reader-" + Guid.NewGuid().ToString("N"));
        private string route;
        private Process socat;
        private SerialReader reader;

        protected Facade()
        {
            // The controller comes from getInstance, given this test's listener.
            controller = BBDeviceController.getInstance(listener.Proxy);
        }

        internal static string GroupOne
        {
            get { return StringTable.fns(-1170986370) + ":" + StringTable.fns(-1170986395); }
        }

        internal static string GroupTwo
        {
            get { return StringTable.fns(-1170986364) + ":" + StringTable.fns(-1170986357); }
        }

        internal void Connect(string route)
        {
            this.route = route;
            // "usb2" shows only group two and "both" shows both groups joined by ';'. Every other
            // route, bt, audio and tlv included, shows group one.
            Environment.SetEnvironmentVariable("LORBETIX_USB_DEVICES", route == "usb2" ? GroupTwo : route == "both" ? GroupOne + ";" + GroupTwo : GroupOne);
            // Null removes the variable, so any route other than "tlv" gets the default protocol.
            Environment.SetEnvironmentVariable("LORBETIX_READER_PROTOCOL", route == "tlv" ? "tlv" : null);
            if (route == "bt")
            {
                // socat links two ptys. The controller opens one end and the simulated reader
                // opens the ".dev" end.
                socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + pty + " pty,raw,echo=0,link=" + pty + ".dev") { UseShellExecute = false });
                // Waits up to 100 × 50 ms = 5 s for both links to exist.
                for (int i = 0; i < 100 && !(File.Exists(pty) && File.Exists(pty + ".dev")); i++)
                {
                    Thread.Sleep(50);
                }
                reader = new SerialReader(pty + ".dev");
                controller.connectBT(pty);
                listener.Expect("onBTConnected");
            }
            else if (route == "audio")
            {
                controller.startAudio();
            }
            else
            {
                controller.startUsb();
                listener.Expect("onUsbConnected");
            }
        }

        public void Dispose()
        {
            if (route == "bt")
            {
                // The disconnect event is awaited while the reader end is still open. Only then
                // are the reader and socat ended.
                controller.disconnectBT();
                listener.Expect("onBTDisconnected");
                reader.Dispose();
                socat.Kill();
            }
            else if (route == "audio")
            {
                controller.stopAudio();
            }
            else if (route != null)
            {
                controller.stopUsb();
                listener.Expect("onUsbDisconnected");
            }
            // With route null, a second Dispose does nothing.
            route = null;
            // LORBETIX_USB_DEVICES is left set. The next Connect overwrites it.
            Environment.SetEnvironmentVariable("LORBETIX_READER_PROTOCOL", null);
        }

        internal static string Key(int key)
        {
            return StringTable.Get(key);
        }

        /// <summary>
        /// An EMV run on the application chosen, approved by the host and confirmed; its result.
        /// </summary>
        internal TransactionResult EmvRun(int application)
        {
            controller.startEmv(new Dictionary<string, object>());
            listener.Expect("onRequestSelectApplication", typeof(List<string>));
            controller.selectApplication(application);
            listener.Expect("onRequestOnlineProcess", typeof(string));
            controller.sendOnlineProcessResult("8A023030");
            listener.Expect("onRequestFinalConfirm");
            controller.sendFinalConfirmResult(true);
            return (TransactionResult)listener.Expect("onReturnTransactionResult", typeof(TransactionResult))[0];
        }
    }

    /// <summary>One test a job group of the public API, each through a route that carries it.</summary>
    [Collection("UsbHid")]
    public class FacadeTests : Facade
    {
        [Fact]
        public void StaticHelpersComputeFromTheirInput()
        {
            Dictionary<string, string> tlv = new Dictionary<string, string> { { "9F1A", "0840" }, { "5F2A", "0978" } };
            string encoded = BBDeviceController.encodeTlv(tlv);
            // encodeTlv's entry order is not fixed, so both halves are sorted. Each entry is a
            // 2-byte tag, length 02 and a 2-byte value, which is 10 hex characters.
            Assert.Equal(new[] { "9F1A020840", "5F2A020978" }.OrderBy(s => s), new[] { encoded.Substring(0, 10), encoded.Substring(10) }.OrderBy(s => s));
            // decodeTlv gives keys and values as dash-separated hex.
            Assert.Equal("09-78", BBDeviceController.decodeTlv(encoded)["5F-2A"]);
            // The text's bytes follow a prefix and their count, 16-bit little-endian.
            byte[] text = BBDeviceController.getUnicodeCommand("AB");
            Assert.Equal(text.Length - 8, text[6] | text[7] << 8);   // after the 6-byte prefix
        }

        [Theory]
        [InlineData("usb1")]
        [InlineData("usb2")]
        [InlineData("bt")]
        public void ConnectThenDisconnect(string route)
        {
            Connect(route);
            // Both USB routes report USB, whichever engine is behind them.
            Assert.Equal(route == "bt" ? ConnectionMode.BLUETOOTH : ConnectionMode.USB, controller.getConnectionMode());
        }

        [Theory]
        [InlineData("usb1")]
        [InlineData("audio")]
        [InlineData("tlv")]
        public void DeviceInfo(string route)
        {
            Connect(route);
            controller.getDeviceInfo();
            Dictionary<string, string> info = (Dictionary<string, string>)listener.Expect("onReturnDeviceInfo", typeof(Dictionary<string, string>))[0];
            Assert.NotEmpty(info);
            if (route != "tlv")
            {
                Assert.Equal("53-49-4D-30-31-31-39", info["9F-1E"]);   // "SIM" and the card number's last 4 digits
            }
        }

        [Theory]
        [InlineData("usb1")]
        [InlineData("audio")]
        public void TheReaderAsksForTheAmount(string route)
        {
            // Set before Connect and cleared in finally, so no other test sees the reader ask for
            // an amount.
            Environment.SetEnvironmentVariable("LORBETIX_READER_ASK_AMOUNT", "1");
            try
            {
                Connect(route);
                controller.startEmv(new Dictionary<string, object>());
                listener.Expect("onRequestSetAmount");
                controller.cancelSetAmount();
                Assert.Equal(TransactionResult.CANCELED, listener.Expect("onReturnTransactionResult", typeof(TransactionResult))[0]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LORBETIX_READER_ASK_AMOUNT", null);
            }
        }

        [Theory]
        [InlineData("usb1")]
        [InlineData("audio")]
        [InlineData("usb2")]
        [InlineData("tlv")]
        public void CheckCardWaitsThenGivesTheSwipedCard(string route)
        {
            Connect(route);
            controller.checkCard(new Dictionary<string, object> { { Key(-1170988313), "30" } });
            Assert.Equal(CheckCardMode.SWIPE_OR_INSERT, listener.Expect("onWaitingForCard", typeof(CheckCardMode))[0]);
            object[] card = listener.Expect("onReturnCheckCardResult", typeof(CheckCardResult), typeof(Dictionary<string, string>));
            Assert.Equal(CheckCardResult.MSR, card[0]);
        }

        [Theory]
        [InlineData("usb1", "8A023030", true, TransactionResult.APPROVED)]
        [InlineData("bt", "8A023035", true, TransactionResult.DECLINED)]
        [InlineData("audio", "8A023030", false, TransactionResult.CANCELED)]
        public void EmvRunEndsWithTheHostsAnswer(string route, string online, bool confirm, TransactionResult expected)
        {
            Connect(route);
            controller.startEmv(new Dictionary<string, object>());
            // The simulated card offers these two applications in this order, so index 1 is DEBIT.
            Assert.Equal(new List<string> { "CREDIT 0119", "DEBIT 0119" }, listener.Expect("onRequestSelectApplication", typeof(List<string>))[0]);
            controller.selectApplication(1);
            // The online request carries the chosen application's label as ASCII hex.
            Assert.Contains("DEBIT 0119".Select(c => ((int)c).ToString("X2")).Aggregate(string.Concat), (string)listener.Expect("onRequestOnlineProcess", typeof(string))[0]);
            // "8A023035" answers "05" instead of "00", which the bt row expects to decline.
            controller.sendOnlineProcessResult(online);
            listener.Expect("onRequestFinalConfirm");
            controller.sendFinalConfirmResult(confirm);
            Assert.Equal(expected, listener.Expect("onReturnTransactionResult", typeof(TransactionResult))[0]);
        }

        [Fact]
        public void PinEntryGivesTheFormatZeroBlock()
        {
            Connect("usb1");
            controller.startPinEntry(new Dictionary<string, object>());
            object[] pin = listener.Expect("onReturnPinEntryResult", typeof(PinEntryResult), typeof(Dictionary<string, string>));
            Assert.Equal(PinEntryResult.ENTERED, pin[0]);
            // 041234FFFFFFFFFF XOR 0000 and the card number's 12 digits before its check digit (0000173900101011)
            Assert.Equal("04-12-23-C6-FF-EF-EF-EE", ((Dictionary<string, string>)pin[1])["99"]);
        }

        [Theory]
        [InlineData("usb1")]
        [InlineData("audio")]
        public void IccPowerOnApduPowerOff(string route)
        {
            Connect(route);
            controller.powerOnIcc(new Dictionary<string, object>());
            object[] on = listener.Expect("onReturnPowerOnIccResult", typeof(bool), typeof(string), typeof(string), typeof(int));
            // Only the success flag and the last value are compared.
            Assert.Equal(new object[] { true, 12 }, new[] { on[0], on[3] });
            controller.sendApdu(new Dictionary<string, object> { { Key(-1170987424), "00A4040007A0000000031010" } });
            object[] apdu = listener.Expect("onReturnApduResult", typeof(bool), typeof(Dictionary<string, object>));
            // The expected text is the command followed by status word 9000.
            Assert.EndsWith("00A4040007A00000000310109000", (string)((Dictionary<string, object>)apdu[1])[Key(-1170987424)]);
            controller.powerOffIcc();
            Assert.Equal(true, listener.Expect("onReturnPowerOffIccResult", typeof(bool))[0]);
        }

        [Theory]
        [InlineData("usb1")]
        [InlineData("audio")]
        public void CapkList(string route)
        {
            Connect(route);
            controller.getCAPKList();
            List<CAPK> keys = (List<CAPK>)listener.Expect("onReturnCAPKList", typeof(List<CAPK>))[0];
            // Only the first two RIDs are compared.
            Assert.Equal(new[] { "A000000003", "A000000004" }, keys.Take(2).Select(k => k.rid));
        }

        [Theory]
        [InlineData("usb1")]
        [InlineData("audio")]
        public void EmvCardDataIsThatOfTheLastTransaction(string route)
        {
            Connect(route);
            // Index 0 selects the CREDIT application, whose label the data below carries.
            EmvRun(0);
            controller.getEmvCardData();
            object[] data = listener.Expect("onReturnEmvCardDataResult", typeof(bool), typeof(string));
            Assert.Equal(true, data[0]);
            Assert.Equal("500B43524544495420303131395A084761739001010119", data[1]);   // "CREDIT 0119" and the card number
            // The card number is read under a hidden key (PaymentTerminal.cs:1239), so it is not found.
            controller.getEmvCardNumber();
            Assert.Equal(new object[] { false, "" }, listener.Expect("onReturnEmvCardNumber", typeof(bool), typeof(string)));
            // The reader keeps a report of each transaction; the list gives each one's first byte.
            controller.getEmvReportList();
            Assert.Contains("00", ((Dictionary<string, string>)listener.Expect("onReturnEmvReportList", typeof(Dictionary<string, string>))[0]).Values);
        }

        [Fact]
        public void PinEntryIsCanceledOrBypassedWhileUnderWay()
        {
            // The 2000 ms card delay keeps the pin entry under way, so the cancel and the bypass
            // arrive before it ends.
            Environment.SetEnvironmentVariable("LORBETIX_CARD_DELAY_MS", "2000");
            try
            {
                Connect("bt");
                controller.startPinEntry(new Dictionary<string, object>());
                controller.cancelPinEntry();
                Assert.Equal(PinEntryResult.CANCEL, listener.Expect("onReturnPinEntryResult", typeof(PinEntryResult), typeof(Dictionary<string, string>))[0]);
                controller.startPinEntry(new Dictionary<string, object>());
                controller.bypassPinEntry();
                Assert.Equal(PinEntryResult.BYPASS, listener.Expect("onReturnPinEntryResult", typeof(PinEntryResult), typeof(Dictionary<string, string>))[0]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LORBETIX_CARD_DELAY_MS", null);
            }
        }

        [Fact]
        public void PhoneNumberIsTypedOrCanceled()
        {
            Connect("bt");
            controller.startGetPhoneNumber();
            Assert.Equal(new object[] { PhoneEntryResult.ENTERED, "5550100" }, listener.Expect("onReturnPhoneNumber", typeof(PhoneEntryResult), typeof(string)));
            // The second entry is cancelled before it gives a number.
            controller.startGetPhoneNumber();
            controller.cancelGetPhoneNumber();
            Assert.Equal(PhoneEntryResult.CANCEL, listener.Expect("onReturnPhoneNumber", typeof(PhoneEntryResult), typeof(string))[0]);
        }

        [Fact]
        public void DataIsEncryptedUnderTheReadersKey()
        {
            Connect("usb1");
            controller.encryptDataWithSettings(new Dictionary<string, object> { { Key(-1170988194), "00112233445566778899AABBCCDDEEFF" } });
            object[] result = listener.Expect("onReturnEncryptDataResult", typeof(bool), typeof(Dictionary<string, string>));
            Assert.Equal(true, result[0]);
            using (TripleDES des = TripleDES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                // 00, 11, … FF, the same bytes that were sent.
                byte[] plain = Enumerable.Range(0, 16).Select(i => (byte)(i * 0x11)).ToArray();
                // K1+K2 from the crypto tests, as a 16-byte two-key triple DES key. Under ECB
                // without padding, two blocks go in and two come out.
                byte[] key = Enumerable.Range(0, 16).Select(i => Convert.ToByte("0123456789ABCDEFFEDCBA9876543210".Substring(i * 2, 2), 16)).ToArray();
                Assert.Equal(BitConverter.ToString(des.CreateEncryptor(key, null).TransformFinalBlock(plain, 0, 16)), ((Dictionary<string, string>)result[1])["C0"]);
            }
        }

        [Fact]
        public void SessionKeyAndSessionAreRefusedForTheirHiddenLengthFormat()
        {
            Connect("usb1");
            // MessageCodec.LengthToHex formats each length with a hidden format (MessageCodec.cs:423),
            // so the reader gets no well-formed TLV and refuses both.
            controller.injectSessionKey(new Dictionary<string, string> { { Key(-1170988194), "0123456789ABCDEF0F1E2D3C4B5A6978" } });
            Assert.Equal(false, listener.Expect("onReturnInjectSessionKeyResult", typeof(bool), typeof(Dictionary<string, string>))[0]);
            controller.initSession("TOKEN");
            // initSession reports through onSessionError instead of a result callback.
            Assert.Equal(SessionError.INVALID_VENDOR_TOKEN, listener.Expect("onSessionError", typeof(SessionError), typeof(string))[0]);
        }

        [Theory]
        [InlineData("usb1")]
        [InlineData("audio")]
        public void ATerminalSettingNotStoredIsNotFound(string route)
        {
            Connect(route);
            controller.readTerminalSetting("DF8400");
            Assert.Equal(TerminalSettingStatus.TAG_NOT_FOUND, ((Dictionary<string, object>)listener.Expect("onReturnReadTerminalSettingResult", typeof(Dictionary<string, object>))[0])["DF8400"]);
        }

        [Fact]
        public void TheAudioReaderIsHere()
        {
            Connect("audio");
            controller.isDeviceHere();
            Assert.Equal(true, listener.Expect("onDeviceHere", typeof(bool))[0]);
        }

        [Fact]
        public void PrintThroughTheSessionManager()
        {
            Connect("tlv");
            // startPrint is followed by the data as a getUnicodeCommand frame, and then a single
            // print result.
            controller.startPrint(1, 30);
            controller.sendPrintData(BBDeviceController.getUnicodeCommand("RECEIPT 42"));
            Assert.Equal(PrintResult.SUCCESS, listener.Expect("onReturnPrintResult", typeof(PrintResult))[0]);
        }

        [Fact]
        public void RawCommandAnswersTheInternalListener()
        {
            Listener<InternalListener> internals = new Listener<InternalListener>();
            // Set before Connect so the answer to the raw command reaches it.
            controller.internalListener = internals.Proxy;
            Connect("usb1");
            controller.internalFunction3("00B2010C00");
            object[] answer = internals.Expect("onInternalFunction1", typeof(bool), typeof(string));
            Assert.Equal(true, answer[0]);
            // The raw command's answer ends with the command followed by 9000.
            Assert.EndsWith("00B2010C009000", (string)answer[1]);
        }
    }
}
