using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;
using Mode = emvswipeapi_pcwd.CheckCardMode;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The emvswipe engine (DeviceController) and its listener: the audio jack (DeviceSession2 through
    /// the jack stand-in) or a USB group-2 reader (the host engine through the usb_hid stand-in);
    /// each test ends the session it started.
    /// </summary>
    public abstract class IccChannel : IDisposable
    {
        internal readonly Listener<AudioRouteType> events = new Listener<AudioRouteType>();
        internal readonly DeviceController controller = DeviceController.Create(null);

        protected IccChannel()
        {
            controller.SetCardReader(events.Proxy);
            Environment.SetEnvironmentVariable("LORBETIX_USB_DEVICES", StringTable.fns(-1170986364) + ":" + StringTable.fns(-1170986357));
        }

        public virtual void Dispose()
        {
            if (controller.GetSessionState() == LinkState.Audio)
            {
                controller.Disconnect();
            }
            if (controller.GetSessionState() == LinkState.Bluetooth)
            {
                controller.StopSession();
                events.Expect("OnUsbFallback");
            }
        }

        internal static string Ascii(string text)
        {
            return BitConverter.ToString(Encoding.ASCII.GetBytes(text));
        }
    }

    /// <summary>
    /// The jobs through DeviceController as the facade calls it, answered by the simulated reader on
    /// the audio jack or behind the usb_hid stand-in through AudioRouteType.
    /// </summary>
    [Collection("UsbHid")]
    public class IccChannelTests : IccChannel
    {
        [Fact]
        public void AudioDeviceInfo()
        {
            controller.Connect();
            controller.ReadCard();
            Dictionary<string, string> info = (Dictionary<string, string>)events.Expect("OnTerminalData", typeof(Dictionary<string, string>))[0];
            Assert.Contains(Ascii("SIM0119"), info.Values);     // "SIM" and the card number's last 4 digits
        }

        [Fact]
        public void AudioCheckCardWaitsThenGivesTheDecodedSwipe()
        {
            controller.Connect();
            controller.StartCheckCard(new Dictionary<string, object> { { StringTable.fns(-1170988313), "30" } });
            Assert.Equal(Mode.SWIPE_OR_INSERT, events.Expect("OnCheckCardMode", typeof(Mode))[0]);
            object[] card = events.Expect("OnCardResultDetails", typeof(ReaderData), typeof(Dictionary<string, string>));
            Assert.Equal(ReaderData.MSR, card[0]);
            Assert.Contains(((Dictionary<string, string>)card[1]).Values, v => v.StartsWith("47-61-73") && v.EndsWith("01-19"));
        }

        [Theory]
        [InlineData("8A023030", true, "APPROVED")]
        [InlineData("8A023035", true, "DECLINED")]
        [InlineData("8A023030", false, "CANCELED")]
        public void AudioEmvRunEndsWithTheHostsAnswer(string online, bool confirm, string expected)
        {
            controller.Connect();
            controller.StartEmv(new Dictionary<string, object>());
            Assert.Equal(new List<string> { "CREDIT 0119", "DEBIT 0119" }, events.Expect("OnFileList", typeof(List<string>))[0]);
            controller.SelectItem(1);
            Assert.Contains(Ascii("DEBIT 0119").Replace("-", ""), (string)events.Expect("OnToggleError", typeof(string))[0]);
            controller.SendOptionalData(online);
            events.Expect("OnPlaybackEnded");
            controller.SetTertiaryFlag(confirm);
            Assert.Contains(Ascii("DEBIT 0119").Replace("-", ""), (string)events.Expect("OnDataString", typeof(string))[0]);
            Assert.Equal(expected, events.Expect("OnTransactionResult", typeof(ReaderEvent), typeof(Dictionary<string, string>))[0].ToString());
        }

        [Fact]
        public void UsbGroupTwoStartsThroughTheHostAndGivesDeviceInfo()
        {
            controller.StartDefaultSession();
            events.Expect("OnDirectModeEntered");
            controller.ReadCard();
            Dictionary<string, string> info = (Dictionary<string, string>)events.Expect("OnTerminalData", typeof(Dictionary<string, string>))[0];
            Assert.True(info.ContainsKey(CardReaderController.Parsed(ResourceKeys.LookupText51)));
        }
    }
}
