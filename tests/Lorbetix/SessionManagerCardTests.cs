using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using global::Lorbetix.BBDevice.ClassicDesktop;
using global::Lorbetix.ValsaVel.ClassicDesktop;
using Xunit;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The session manager's card jobs through the public BBDeviceController: on "tlv" (the TLV
    /// reader, AudioHost and CardReaderController) and, for the jobs the facade sends through
    /// DeviceController's host, on "usb2" too.
    /// </summary>
    [Collection("UsbHid")]
    public class SessionManagerCardTests : Facade
    {
        /// <summary>The reader's data key, as the 3DES key the tests check its answers with.</summary>
        private static string Encrypted(byte[] plain)
        {
            // ECB with no padding needs inputs that are whole 8-byte blocks. The PIN block is 8
            // bytes and the data is 16. The IV is unused in ECB, so null is passed.
            using (TripleDES des = TripleDES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                // 32 hex characters give the 16-byte two-key 3DES key.
                byte[] key = Enumerable.Range(0, 16).Select(i => Convert.ToByte("0123456789ABCDEFFEDCBA9876543210".Substring(i * 2, 2), 16)).ToArray();
                return BitConverter.ToString(des.CreateEncryptor(key, null).TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        [Fact]
        public void PinEntryIsEnteredCanceledOrBypassed()
        {
            Connect("tlv");
            controller.startPinEntry(new Dictionary<string, object>());
            object[] pin = listener.Expect("onReturnPinEntryResult", typeof(PinEntryResult), typeof(Dictionary<string, string>));
            Assert.Equal(PinEntryResult.ENTERED, pin[0]);
            // 041234FFFFFFFFFF XOR 0000 and the card number's 12 digits before its check digit (0000173900101011)
            Assert.Equal("04-12-23-C6-FF-EF-EF-EE", ((Dictionary<string, string>)pin[1])["99"]);
            controller.cancelPinEntry();
            Assert.Equal(PinEntryResult.CANCEL, listener.Expect("onReturnPinEntryResult", typeof(PinEntryResult), typeof(Dictionary<string, string>))[0]);
            controller.bypassPinEntry();
            Assert.Equal(PinEntryResult.BYPASS, listener.Expect("onReturnPinEntryResult", typeof(PinEntryResult), typeof(Dictionary<string, string>))[0]);
        }

        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void PinAndDataAreEncryptedUnderTheReadersKey(string route)
        {
            Connect(route);
            // The PIN field's eight bits, one byte each, XOR the account field's eight characters.
            controller.encryptPin(new Dictionary<string, object> { { Key(-1170952675), "10100000" }, { Key(-1170977832), "ABCD1234" } });
            object[] pin = listener.Expect("onReturnEncryptPinResult", typeof(bool), typeof(Dictionary<string, string>));
            Assert.Equal(true, pin[0]);
            // Each account character is XORed with 0 or 1. 'A' (0x41) XOR 1 gives 0x40, and 'B'
            // XOR 0 stays 'B'.
            byte[] block = "ABCD1234".Select((c, i) => (byte)(c ^ ("10100000"[i] - '0'))).ToArray();
            Assert.Equal(Encrypted(block), ((Dictionary<string, string>)pin[1])["C0"]);
            controller.encryptDataWithSettings(new Dictionary<string, object> { { Key(-1170988194), "00112233445566778899AABBCCDDEEFF" } });
            object[] data = listener.Expect("onReturnEncryptDataResult", typeof(bool), typeof(Dictionary<string, string>));
            Assert.Equal(true, data[0]);
            // i × 0x11 gives 0x00, 0x11, …, 0xFF, the same 16 bytes as the hex string sent.
            Assert.Equal(Encrypted(Enumerable.Range(0, 16).Select(i => (byte)(i * 0x11)).ToArray()), ((Dictionary<string, string>)data[1])["C0"]);
        }

        [Fact]
        public void SessionKeyIsTaken()
        {
            Connect("tlv");
            controller.injectSessionKey(new Dictionary<string, string> { { Key(-1170988194), "0123456789ABCDEF0F1E2D3C4B5A6978" } });
            Assert.Equal(true, listener.Expect("onReturnInjectSessionKeyResult", typeof(bool), typeof(Dictionary<string, string>))[0]);
        }

        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void SessionIsInitializedThenResetWhileTheLinkStays(string route)
        {
            Connect(route);
            // Only the "tlv" route raises onSessionInitialized, so on "usb2" the test checks the
            // flag alone.
            controller.initSession("TOKEN");
            if (route == "tlv")
            {
                listener.Expect("onSessionInitialized");   // group 2's relay has no session event
            }
            Assert.True(controller.isSessionInitialized());
            controller.resetSession();
            Assert.False(controller.isSessionInitialized());
            // The reader still answers.
            controller.cancelCheckCard();
            // An answer after the reset shows the reset cleared only the session and left the link
            // up.
            listener.Expect("onReturnCancelCheckCardResult", typeof(bool));
        }

        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void IccPowerOnApduPowerOff(string route)
        {
            Connect(route);
            controller.powerOnIcc(new Dictionary<string, object>());
            // The answer to reset is 8 bytes, matching the length of 8 that comes with it.
            Assert.Equal(new object[] { true, null, "3B-64-00-00-30-31-31-39", 8 }, listener.Expect("onReturnPowerOnIccResult", typeof(bool), typeof(string), typeof(string), typeof(int)));
            // 24 hex characters make a 12-byte APDU. The reply echoes it with status 90 00
            // appended.
            controller.sendApdu(new Dictionary<string, object> { { Key(-1170987424), "00A4040007A0000000031010" }, { Key(-1170987395), 12 } });
            object[] apdu = listener.Expect("onReturnApduResult", typeof(bool), typeof(Dictionary<string, object>));
            Assert.Equal(true, apdu[0]);
            Assert.Equal("00-A4-04-00-07-A0-00-00-00-03-10-10-90-00", ((Dictionary<string, object>)apdu[1])[Key(-1170987424)]);
            controller.powerOffIcc();
            Assert.Equal(true, listener.Expect("onReturnPowerOffIccResult", typeof(bool))[0]);
        }

        [Fact]
        public void NfcDetectionFindsTheCardThenStops()
        {
            Connect("tlv");
            controller.startNfcDetection(new Dictionary<string, object>());
            object[] found = listener.Expect("onReturnNfcDetectCardResult", typeof(NfcDetectCardResult), typeof(Dictionary<string, object>));
            Assert.Equal(NfcDetectCardResult.CARD_DETECTED, found[0]);
            // 4761739001010119 packed two digits per byte starts 47 61 73 90.
            Assert.Contains("47-61-73-90", ((Dictionary<string, object>)found[1]).Values);   // the card number's first 4 bytes
            controller.stopNfcDetection(new Dictionary<string, object>());
            Assert.Equal(NfcDetectCardResult.CARD_REMOVED, listener.Expect("onReturnNfcDetectCardResult", typeof(NfcDetectCardResult), typeof(Dictionary<string, object>))[0]);
        }

        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void BatchDataEmvCardDataAndNumberAreThoseOfTheLastTransaction(string route)
        {
            Connect(route);
            EmvRun(1);
            // Each digit appears as its ASCII code, so '4' becomes 34, in dash-separated form.
            string number = BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes("4761739001010119"));
            Assert.Contains(number, (string)listener.Expect("onReturnBatchData", typeof(string))[0]);
            controller.getEmvCardData();
            object[] data = listener.Expect("onReturnEmvCardDataResult", typeof(bool), typeof(string));
            Assert.Equal(true, data[0]);
            Assert.Contains(Hex("DEBIT 0119"), (string)data[1]);
            Assert.Contains(Hex("4761739001010119"), (string)data[1]);
            controller.getEmvCardNumber();
            Assert.Equal(new object[] { true, number }, listener.Expect("onReturnEmvCardNumber", typeof(bool), typeof(string)));
        }

        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void ApplicationChoiceIsCanceledAndTheFinalConfirmationCarriesTheHostsTlv(string route)
        {
            Connect(route);
            controller.startEmv(new Dictionary<string, object>());
            listener.Expect("onRequestSelectApplication", typeof(List<string>));
            controller.cancelSelectApplication();
            Assert.Equal(TransactionResult.CANCELED, listener.Expect("onReturnTransactionResult", typeof(TransactionResult))[0]);
            // The batch data of the canceled run must be taken here. Otherwise the final check
            // would read it instead of the approved run's data.
            listener.Expect("onReturnBatchData", typeof(string));
            controller.startEmv(new Dictionary<string, object>());
            listener.Expect("onRequestSelectApplication", typeof(List<string>));
            controller.selectApplication(0);
            listener.Expect("onRequestOnlineProcess", typeof(string));
            controller.sendOnlineProcessResult("8A023030");
            listener.Expect("onRequestFinalConfirm");
            controller.sendFinalConfirmResult(true, "9F3602ABCD");
            Assert.Equal(TransactionResult.APPROVED, listener.Expect("onReturnTransactionResult", typeof(TransactionResult))[0]);
            // The host's 9F36 (in the parser's hex form) is in the batch data.
            Assert.Contains("9F-3602AB-CD", (string)listener.Expect("onReturnBatchData", typeof(string))[0]);
        }

        private static string Hex(string text)
        {
            return BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(text)).Replace("-", string.Empty);
        }

        [Fact]
        public void NfcDataExchangeEchoesTheDataWithItsStatus()
        {
            Connect("tlv");
            Dictionary<string, object> exchange = new Dictionary<string, object> { { Key(-1170989896), ReadNdefRecord.READ_1ST }, { Key(-1170953180), "00B0000010" } };
            // No card detected yet.
            controller.nfcDataExchange(exchange);
            // Before any card is detected, the exchange fails with false.
            Assert.Equal(false, listener.Expect("onReturnNfcDataExchangeResult", typeof(bool), typeof(Dictionary<string, string>))[0]);
            controller.startNfcDetection(new Dictionary<string, object>());
            listener.Expect("onReturnNfcDetectCardResult", typeof(NfcDetectCardResult), typeof(Dictionary<string, object>));
            controller.nfcDataExchange(exchange);
            object[] result = listener.Expect("onReturnNfcDataExchangeResult", typeof(bool), typeof(Dictionary<string, string>));
            Assert.Equal(true, result[0]);
            Assert.Contains("00-B0-00-00-10-90-00", ((Dictionary<string, string>)result[1]).Values);
        }

        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void CancelCheckCardIsTheReadersAnswer(string route)
        {
            // A 10-second card delay keeps the card from arriving before the cancel. The variable
            // is process-wide, so it is cleared in the finally block.
            Environment.SetEnvironmentVariable("LORBETIX_CARD_DELAY_MS", "10000");
            try
            {
                Connect(route);
                controller.checkCard(new Dictionary<string, object> { { Key(-1170988313), "30" } });
                listener.Expect("onWaitingForCard", typeof(CheckCardMode));
                controller.cancelCheckCard();
                Assert.Equal(true, listener.Expect("onReturnCancelCheckCardResult", typeof(bool))[0]);
                // Nothing left to cancel.
                controller.cancelCheckCard();
                // With nothing pending, a second cancel answers false.
                Assert.Equal(false, listener.Expect("onReturnCancelCheckCardResult", typeof(bool))[0]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LORBETIX_CARD_DELAY_MS", null);
            }
        }
    }
}
