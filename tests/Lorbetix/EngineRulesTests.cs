using System;
using System.Collections.Generic;
using Xunit;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The rules of the engine's frame layer and its USB HID transport.
    /// </summary>
    [Collection("UsbHid")]
    public class EngineRulesTests
    {
        /// <summary>
        /// A command frame on the given channel with no payload.
        /// </summary>
        private static byte[] Frame(byte channel)
        {
            return new CommandMessage(CommandCodes.ehj, CardReaderController.DefaultFlag, channel, null).ToBytes();
        }

        [Fact]
        public void ShortLongOrUncheckedPacketsAskForAtMostTwoResends()
        {
            // CardReaderController keeps CurrentMessage and SendCount static, so they are reset
            // here. Classes sharing them sit in the "UsbHid" collection so they never run at once.
            EngineTests.Recorder events = new EngineTests.Recorder();
            AudioHost host = new AudioHost();
            host.SetDeviceCallbacks(events);
            CardReaderController controller = new CardReaderController(host);
            CardReaderController.CurrentMessage = new CommandMessage(CommandCodes.ehj, 0, Channel.Primary, null);
            CardReaderController.SendCount = 0;
            byte[] unchecked_ = Frame(Channel.Data);
            // The frame keeps its length, but its last byte changes, so its check fails.
            unchecked_[unchecked_.Length - 1] ^= 1;
            // A short packet and one that does not match its declared length each only ask for a
            // resend. Nothing is reported within 300 ms.
            controller.OnPacketReceived(new byte[5], false);
            controller.OnPacketReceived(new byte[] { 1, 0, 0, 0, 9, 0, 0 }, false);
            Assert.Equal("nothing", events.Next(300));
            // A third bad packet goes past the two resends, so a CommError log follows.
            controller.OnPacketReceived(unchecked_, false);
            Assert.Equal("log CommError", events.Next());
        }

        [Theory]
        [InlineData("Busy", "log DeviceBusy")]
        [InlineData("Error", "log DeviceError")]
        [InlineData("Timeout", "log Timeout")]
        [InlineData("Unsupported", "log CommandNotSupported")]
        public void ChannelsOtherThanDataReportTheirError(string channel, string expected)
        {
            EngineTests.Recorder events = new EngineTests.Recorder();
            AudioHost host = new AudioHost();
            host.SetDeviceCallbacks(events);
            // Channel's codes are static non-public fields, read by reflection so the theory can
            // name them. A renamed field makes GetField return null.
            byte code = (byte)typeof(Channel).GetField(channel, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            new CardReaderController(host).OnPacketReceived(Frame(code), false);
            Assert.Equal(expected, events.Next());
        }

        [Fact]
        public void AudioJackPlaysEachFrameOut()
        {
            string output = System.IO.Path.GetTempFileName();
            // The audio output is written to the file this variable names.
            Environment.SetEnvironmentVariable("LORBETIX_AUDIO_OUT", output);
            AudioHost host = new AudioHost();
            host.StartAudio();
            try
            {
                host.GetDeviceInfo();
                long played = 0;
                // Polls up to 40 × 100 ms = 4 s for the file to grow.
                for (int i = 0; i < 40 && played == 0; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    played = new System.IO.FileInfo(output).Length;
                }
                Assert.True(played > 0);
            }
            finally
            {
                host.Stop();
                // Cleared so later tests don't write to the file.
                Environment.SetEnvironmentVariable("LORBETIX_AUDIO_OUT", null);
            }
        }

        [Fact]
        public void FeatureReportReaderCarriesASplitReply()
        {
            Environment.SetEnvironmentVariable("LORBETIX_USB_DEVICES",
                StringTable.fns(-1170986370) + ":" + StringTable.fns(-1170986395));
            EngineTests.Recorder events = new EngineTests.Recorder();
            AudioHost host = new AudioHost();
            host.SetDeviceCallbacks(events);
            host.DetectUsbDevice();
            try
            {
                Assert.Equal("connected True", events.Next());
                host.GetDeviceInfo();
                string info = events.Next();
                // Both keys must be present, which needs the parts of the reply joined into one.
                Assert.Contains(CardReaderController.Parsed(ResourceKeys.LookupText51) + "=", info);
                Assert.Contains(CardReaderController.Parsed(ResourceKeys.LookupText368) + "=", info);
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
