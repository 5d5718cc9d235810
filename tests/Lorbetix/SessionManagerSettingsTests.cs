using System;
using System.Collections.Generic;
using global::Lorbetix.BBDevice.ClassicDesktop;
using global::Lorbetix.ValsaVel.ClassicDesktop;
using Xunit;

namespace Tests.Lorbetix
{
    /// <summary>
    /// Terminal settings, AIDs, CAPKs and GPRS settings through the facade on the session manager's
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

        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void CapkListAndDetailOfAnEmptyReader(string route)
        {
            Connect(route);
            controller.getCAPKList();
            Assert.Empty((List<CAPK>)listener.Expect("onReturnCAPKList", typeof(List<CAPK>))[0]);
            controller.getCAPKDetail("00");
            Assert.Equal(string.Empty, ((CAPK)listener.Expect("onReturnCAPKDetail", typeof(CAPK))[0]).rid);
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
