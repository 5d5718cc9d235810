using System;
using System.Collections.Generic;
using global::Lorbetix.BBDevice.ClassicDesktop;
using global::Lorbetix.ValsaVel.ClassicDesktop;
using Xunit;

namespace Tests.Lorbetix
{
    /// <summary>
    /// Terminal settings, AIDs, CAPKs, GPRS and WiFi settings through the facade on the session manager's
    /// route ("tlv") and, where the facade sends them through DeviceController's host, on USB group
    /// 2: the reader keeps what is written and returns it when read.
    /// </summary>
    [Collection("UsbHid")]
    public class SessionManagerSettingsTests : Facade
    {
        private static readonly Type Statuses = typeof(Dictionary<string, TerminalSettingStatus>), Values = typeof(Dictionary<string, object>);

        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void TerminalSettingsWrittenAreReadBack(string route)
        {
            Connect(route);
            controller.updateTerminalSettings("DF840102ABCD9F1A020840");
            Dictionary<string, TerminalSettingStatus> refused = (Dictionary<string, TerminalSettingStatus>)listener.Expect("onReturnUpdateTerminalSettingsResult", Statuses)[0];
            Assert.Equal(TerminalSettingStatus.TAG_NOT_ALLOWED_TO_ACCESS, Assert.Single(refused).Value);
            controller.readTerminalSetting("DF8401");
            Assert.Equal("AB-CD", Assert.Single((Dictionary<string, object>)listener.Expect("onReturnReadTerminalSettingResult", Values)[0]).Value);
        }

        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void AidWrittenIsReadBack(string route)
        {
            Connect(route);
            controller.updateAID(new Dictionary<string, string> { { Key(-1170980800), "00000007" } });
            Assert.Empty((Dictionary<string, TerminalSettingStatus>)listener.Expect("onReturnUpdateAIDResult", Statuses)[0]);
            controller.readAID("00000007");
            Assert.Contains("00-00-00-07", ((Dictionary<string, object>)listener.Expect("onReturnReadAIDResult", Values)[0]).Values);
        }

        [Fact]
        public void GprsSettingsWrittenAreReadBack()
        {
            Connect("tlv");
            controller.updateGprsSettings(new Dictionary<string, string> { { Key(-1170950537), "APN" }, { Key(-1170950524), "U" }, { Key(-1170950498), "" }, { Key(-1170950481), "" } });
            Assert.Equal(true, listener.Expect("onReturnUpdateGprsSettingsResult", typeof(bool), Statuses)[0]);
            controller.readGprsSettings();
            object[] read = listener.Expect("onReturnReadGprsSettingsResult", typeof(bool), Values);
            Assert.Equal(true, read[0]);
            Assert.Contains("-41-50-4E-", (string)Assert.Single((Dictionary<string, object>)read[1]).Value);
        }

        [Fact]
        public void WiFiSettingsWritten()
        {
            Connect("tlv");
            controller.updateWiFiSettings(new Dictionary<string, string> { { Key(-1170950468), "SSID" }, { Key(-1170950481), "" }, { Key(-1170950461), "300" } });
            object[] written = listener.Expect("onReturnUpdateWiFiSettingsResult", typeof(bool), Statuses);
            Assert.Equal(true, written[0]);
            Assert.Empty((Dictionary<string, TerminalSettingStatus>)written[1]);
        }

        /// <summary>
        /// The reader ships with two keys (RID A0000000F0 + n, index n, at location n - 1); one
        /// updated joins them and is found by its RID and index; one not there is not removed. The
        /// list's keys come without their fields: their wrapper's tag (a stand-in) is primitive.
        /// </summary>
        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void CapkUpdatedIsListedFoundAndDetailed(string route)
        {
            Connect(route);
            controller.getCAPKList();
            Assert.Equal(2, ((List<CAPK>)listener.Expect("onReturnCAPKList", typeof(List<CAPK>))[0]).Count);
            controller.updateCAPK(new CAPK { location = "03", rid = "A000000003", index = "92", exponent = "03", size = "0008", modulus = "C1D2E3F4A5B6C7D8", checksum = new string('7', 40) });
            Assert.Equal(true, listener.Expect("onReturnUpdateCAPKResult", typeof(bool))[0]);
            controller.findCAPKLocation(new Dictionary<string, string> { { Key(-1170952609), "A000000003" }, { Key(-1170952599), "92" } });
            string location = (string)listener.Expect("onReturnCAPKLocation", typeof(string))[0];
            Assert.Equal("02", location);
            controller.getCAPKDetail(location);
            CAPK capk = (CAPK)listener.Expect("onReturnCAPKDetail", typeof(CAPK))[0];
            Assert.Equal("A0-00-00-00-03", capk.rid);
            Assert.Equal("C1-D2-E3-F4-A5-B6-C7-D8", capk.modulus);
            controller.getCAPKDetail("01");
            Assert.Equal("A0-00-00-00-F2", ((CAPK)listener.Expect("onReturnCAPKDetail", typeof(CAPK))[0]).rid);
            controller.removeCAPK(new Dictionary<string, string> { { Key(-1170952609), "A000000009" }, { Key(-1170952599), "92" } });
            Assert.Equal(false, listener.Expect("onReturnRemoveCAPKResult", typeof(bool))[0]);   // no such key
        }

        /// <summary>
        /// A reply to eme is a settings write's result while the write is pending and the online
        /// request during an EMV dialogue; a FID_HIC_SETUPTAGS reply goes to the read pending.
        /// </summary>
        [Fact]
        public void RepliesSharingACodeGoToThePendingCommand()
        {
            Connect("tlv");
            controller.readTerminalSetting("DF847E");
            Assert.Equal(TerminalSettingStatus.TAG_NOT_FOUND, Assert.Single((Dictionary<string, object>)listener.Expect("onReturnReadTerminalSettingResult", Values)[0]).Value);
            controller.readGprsSettings();
            listener.Expect("onReturnReadGprsSettingsResult", typeof(bool), Values);
            Assert.Null(listener.Next(500, "onReturnReadTerminalSettingResult", Values));
            controller.updateTerminalSettings("DF840201AA");
            Assert.Empty((Dictionary<string, TerminalSettingStatus>)listener.Expect("onReturnUpdateTerminalSettingsResult", Statuses)[0]);
            Assert.Null(listener.Next(500, "onRequestOnlineProcess", typeof(string)));
            controller.startEmv(new Dictionary<string, object>());
            listener.Expect("onRequestSelectApplication", typeof(List<string>));
            controller.selectApplication(0);
            listener.Expect("onRequestOnlineProcess", typeof(string));
            Assert.Null(listener.Next(500, "onReturnUpdateTerminalSettingsResult", Statuses));
            controller.sendOnlineProcessResult("8A023030");
            listener.Expect("onRequestFinalConfirm");
            controller.sendFinalConfirmResult(false);
            listener.Expect("onReturnTransactionResult", typeof(TransactionResult));
        }
    }
}
