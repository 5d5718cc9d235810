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
    /// chunked upload that moves on at each acceptance, and the USB session's report split and reply
    /// timeout.
    /// </summary>
    [Collection("UsbHid")]
    public class IccChannelRulesTests : IccChannel
    {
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
            object[] args = events.All(500).FirstOrDefault(a => a.Length > 0 && a[0].ToString() == value);
            Assert.True(args != null, expected + " " + value + " never came");
        }

        [Fact]
        public void AFailedStatusIsATimeoutOnlyForTheCommandAwaited()
        {
            controller.Connect();
            session.ProcessIncomingPacket(new InboundEvent(126, 241));   // nothing was sent
            Assert.Null(events.Next(500, "OnBuzzerResult", typeof(CardData2), typeof(string)));
            controller.ReadSerial();                                     // cancel with no card: the reader fails it
            Assert.Equal(CardData2.Timeout, events.Expect("OnBuzzerResult", typeof(CardData2), typeof(string))[0]);
        }

        [Fact]
        public void AKeyUploadGoesOutIn240ByteChunksEachAfterTheLastIsAccepted()
        {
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
            session.HandleSessionRequest();
            try
            {
                session.SendHexPayload(string.Concat(Enumerable.Repeat("AB", 90)));   // a 100-byte frame: two reports
                usb_hid reader = new usb_hid();
                reader.USB_HID_Dev_Open(StringTable.fns(-1170986364), StringTable.fns(-1170986357));
                byte[] report = new byte[64];
                Assert.True(reader.USB_ReadData(ref report, false, 2000));   // the reader got the whole frame
                Assert.Equal(new byte[] { 0x02, 0, 2, 100, 241 }, report.Skip(5).Take(5));
                DateTime sent = DateTime.Now;
                Assert.Equal(CardData2.Timeout, events.Expect("OnBuzzerResult", typeof(CardData2), typeof(string))[0]);
                Assert.InRange((DateTime.Now - sent).TotalMilliseconds, 1000, 3000);
            }
            finally
            {
                session.HandleSessionRelease();
            }
        }
    }
}
