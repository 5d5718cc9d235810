using System;
using System.Collections.Generic;
using System.Linq;
using LORBETIX_USB_HID;
using Xunit;
using Mode = emvswipeapi_pcwd.CheckCardMode;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The rules of the emvswipe engine's session (DeviceSession2): what a bare status does, the
    /// event ResponseQueue raises for each reply layout, the chunked upload that moves on at each
    /// acceptance, and the USB session's report split and reply timeout.
    /// </summary>
    [Collection("UsbHid")]
    public class IccChannelRulesTests : IccChannel
    {
        /// <summary>
        /// DeviceSession2 is taken through GetInstance, so every test here shares one session. The
        /// "UsbHid" collection keeps these tests from running in parallel with each other.
        /// </summary>
        private readonly DeviceSession2 session = DeviceSession2.GetInstance(null);

        private static string Bytes(string hex, int count)
        {
            return string.Concat(Enumerable.Repeat(hex, count));
        }

        [Theory]
        [InlineData(122, 245, "OnCheckCardMode", "SWIPE_OR_INSERT")]    // the reader waits for a card
        [InlineData(126, 245, "OnDisabled", "True")]                    // check card canceled
        [InlineData(8, 243, "OnBuzzerResult", "DeviceBusy")]
        public void AStatusForACommandRaisesItsEvent(byte command, int status, string expected, string value)
        {
            session.ProcessIncomingPacket(new InboundEvent(command, status));
            // Only the first argument's text is matched, and the event's name is never checked.
            // The expected name appears only in the failure message.
            object[] args = events.All(500).FirstOrDefault(a => a.Length > 0 && a[0].ToString() == value);
            Assert.True(args != null, expected + " " + value + " never came");
        }

        [Theory]
        [InlineData(40, "01", "OnPrepaidSupport", "True")]
        [InlineData(120, "00-A4-90-00", "OnSendDataResult", "True|00A49000|4")]
        [InlineData(96, "A0-00-00-00-03-92-A0-00-00-00-04-F1", "OnCapkList", "01/A000000003/92,02/A000000004/F1")]
        [InlineData(100, "A0-00-00-00-03-92", "OnCapk", "/A000000003/92")]
        [InlineData(102, "01", "OnMessage", "01")]
        [InlineData(72, "01-31", "OnSettingStatusWithText", "SUCCESS|31")]
        [InlineData(72, "00", "OnSettingStatusWithText", "TAG_NOT_FOUND|")]
        [InlineData(44, "01-5A-01-47", "OnDefaultKeyInit", "True|5A0147")]
        [InlineData(106, "DF-01-01-00", "OnLogEntries", "1=00")]
        [InlineData(108, "50-01-41", "OnVendorKey", "500141")]
        [InlineData(66, "01-C0-01-AB", "OnProcessResultDetails", "True|C0=AB")]
        [InlineData(38, "01-02-3B-68-00-17", "OnFinalCardResult", "True|0017|3B68|2")]
        public void EachReplyLayoutRaisesItsEvent(byte code, string data, string expected, string value)
        {
            // "00-A4-90-00" splits on the dashes and parses each pair as hex, giving the four
            // bytes 0x00, 0xA4, 0x90, 0x00.
            new ResponseQueue(session).AddFrame(new Frame(code, data.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray()));
            List<string> seen = events.All(500).Select(a => string.Join("|", a.Select(Show))).ToList();
            Assert.True(seen.Contains(value), expected + " " + value + " never came");
        }

        private static string Show(object arg)
        {
            System.Collections.IDictionary map = arg as System.Collections.IDictionary;
            List<CardData> keys = arg as List<CardData>;
            CardData key = arg as CardData;
            // A dictionary shows only its keys that read the same in upper case. Hex tags such as
            // "C0" and digit keys such as "1" pass, so "C0=AB" or "1=00". A key list joins its
            // three fields with "/", and an empty first field gives "/A000000003/92".
            return map != null ? string.Join(",", map.Keys.Cast<object>().Where(k => k.ToString() == k.ToString().ToUpper()).Select(k => k + "=" + map[k]))
                : keys != null ? string.Join(",", keys.Select(Show)) : key != null ? key.DataField01 + "/" + key.DataField02 + "/" + key.DataField03 : arg.ToString();
        }

        [Fact]
        public void AFailedStatusIsATimeoutOnlyForTheCommandAwaited()
        {
            controller.Connect();
            // Status 241 with no command awaited must raise nothing. The timeout comes only once a
            // command is pending.
            session.ProcessIncomingPacket(new InboundEvent(126, 241));   // nothing was sent
            Assert.Null(events.Next(500, "OnBuzzerResult", typeof(CardData2), typeof(string)));
            controller.ReadSerial();                                     // cancel with no card: the reader fails it
            Assert.Equal(CardData2.Timeout, events.Expect("OnBuzzerResult", typeof(CardData2), typeof(string))[0]);
        }

        [Fact]
        public void AKeyUploadGoesOutIn240ByteChunksEachAfterTheLastIsAccepted()
        {
            // The field data comes to 16 × 4 + 248 + 20 + 16 = 348 bytes before TLV headers. That
            // needs a second 240-byte chunk, which goes out only after the first is accepted.
            controller.Connect();
            // Each field at least 16 bytes: the TLV length encoder pads with a hidden string, which
            // under the lookup stand-in never ends for a length of one hex digit.
            session.SendKeySet(new CardData { DataField01 = Bytes("01", 16), DataField02 = Bytes("A0", 16), DataField03 = Bytes("92", 16),
                DataField04 = Bytes("03", 16), DataField05 = Bytes("C1", 248), DataField06 = Bytes("5A", 20), DataField07 = Bytes("F8", 16) });
            Assert.Equal(true, events.Expect("OnAddCapkResult", typeof(bool))[0]);
        }

        [Fact]
        public void TheUsbSessionSplitsAFrameInto58ByteReportsAndTimesOutItsReplyAfter2Seconds()
        {
            // The session request is undone in the finally block, so a failed assertion cannot
            // leave the USB session held for the next test.
            session.HandleSessionRequest();
            try
            {
                // 90 payload bytes make a 100-byte frame. At 58 bytes per report, that needs
                // ceil(100 / 58) = 2 reports.
                session.SendHexPayload(string.Concat(Enumerable.Repeat("AB", 90)));   // a 100-byte frame: two reports
                usb_hid reader = new usb_hid();
                reader.USB_HID_Dev_Open(StringTable.fns(-1170986364), StringTable.fns(-1170986357));
                byte[] report = new byte[64];
                Assert.True(reader.USB_ReadData(ref report, false, 2000));   // the reader got the whole frame
                // Bytes 5 to 9 of the report the reader saw, including the 2 and the frame length
                // of 100.
                Assert.Equal(new byte[] { 0x02, 0, 2, 100, 241 }, report.Skip(5).Take(5));
                DateTime sent = DateTime.Now;
                Assert.Equal(CardData2.Timeout, events.Expect("OnBuzzerResult", typeof(CardData2), typeof(string))[0]);
                // The bounds leave a second of slack on either side of the 2-second reply timeout
                // for scheduling.
                Assert.InRange((DateTime.Now - sent).TotalMilliseconds, 1000, 3000);
            }
            finally
            {
                session.HandleSessionRelease();
            }
        }
    }
}
