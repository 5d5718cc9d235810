using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using global::Lorbetix.BBDevice.ClassicDesktop;
using global::Lorbetix.ValsaVel.ClassicDesktop;
using Xunit;
using LinkMode = global::Lorbetix.ValsaVel.ClassicDesktop.ConnectionMode;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The facade's rules: which engine startUsb picks, the guards before a call reaches an engine,
    /// and the barcode encoding of getBarcodeCommand.
    /// </summary>
    [Collection("UsbHid")]
    public class FacadeRulesTests : Facade
    {
        [Fact]
        public void StartUsbPicksTheWisepadEngineForGroupOneEvenWithGroupTwoPluggedIn()
        {
            Environment.SetEnvironmentVariable("LORBETIX_USB_DEVICES", "");
            controller.startUsb();
            Assert.Equal(Error.FAIL_TO_START_USB, listener.Expect("onError", typeof(Error), typeof(string))[0]);
            Connect("both");
            Assert.Equal(LinkMode.USB, PaymentTerminal.GetInstance().GetLinkState());
        }

        [Fact]
        public void CallsOutOfPhaseAnswerWithTheirError()
        {
            controller.getDeviceInfo();
            Assert.Equal(Error.COMM_LINK_UNINITIALIZED, listener.Expect("onError", typeof(Error), typeof(string))[0]);
            Connect("usb1");
            controller.startUsb();
            Assert.Equal(Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE, listener.Expect("onError", typeof(Error), typeof(string))[0]);
            // Printing goes through the session manager only.
            controller.startPrint(1, 30);
            Assert.Equal(Error.CMD_NOT_AVAILABLE, listener.Expect("onError", typeof(Error), typeof(string))[0]);
        }

        [Fact]
        public void ACallWithoutAListenerThrows()
        {
            BBDeviceController.getInstance(null);
            try
            {
                Assert.Throws<NullReferenceException>(() => controller.getDeviceInfo());
            }
            finally
            {
                BBDeviceController.getInstance(listener.Proxy);
            }
        }

        [Fact]
        public void ASecondCheckCardIsBusyUntilTheResultWhichClearsItFirst()
        {
            Connect("usb1");
            DeviceState state = (DeviceState)typeof(BBDeviceController).GetField("deviceState", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            controller.checkCard(new Dictionary<string, object>());
            listener.Expect("onWaitingForCard", typeof(CheckCardMode));
            // The reader's waiting notice clears the mark the call set, so a second call right after
            // the first races it: the mark is set again as a check card under way holds it.
            state.SetBusyCommand(DeviceState.DeviceCommand.CHECK_CARD);
            controller.checkCard(new Dictionary<string, object>());
            Assert.Equal(Error.DEVICE_BUSY, listener.Expect("onError", typeof(Error), typeof(string))[0]);
            listener.Expect("onReturnCheckCardResult", typeof(CheckCardResult), typeof(Dictionary<string, string>));
            controller.checkCard(new Dictionary<string, object>());
            listener.Expect("onWaitingForCard", typeof(CheckCardMode));
            Assert.Null(listener.Next(500, "onError", typeof(Error), typeof(string)));
            listener.Expect("onReturnCheckCardResult", typeof(CheckCardResult), typeof(Dictionary<string, string>));
            // No data at all is read as the empty map, not left busy on a thrown NullReferenceException.
            controller.checkCard(null);
            Assert.Equal(CheckCardMode.SWIPE_OR_INSERT, listener.Expect("onWaitingForCard", typeof(CheckCardMode))[0]);
            listener.Expect("onReturnCheckCardResult", typeof(CheckCardResult), typeof(Dictionary<string, string>));
        }

        [Fact]
        public void TheReadersAcceptanceIsTheResultOfATerminalSettingWriteOnly()
        {
            Connect("usb1");
            object state = typeof(BBDeviceController).GetField("deviceState", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // updateTerminalSetting's own input never passes the hidden tag check, so its command is set as it sets it.
            ((DeviceState)state).SetCommand(DeviceState.DeviceCommand.U_UPDATE_TERMINAL_SETTING);
            PaymentTerminal.GetInstance().HandleFrame(new DerivedKeyProvider(72, 246));
            Assert.Equal(TerminalSettingStatus.TAG_NOT_WRITTEN_CORRECTLY, listener.Expect("onReturnUpdateTerminalSettingResult", typeof(TerminalSettingStatus))[0]);
            Assert.False(((DeviceState)state).IsBusy());
            PaymentTerminal.GetInstance().HandleFrame(new DerivedKeyProvider(72, 245));
            listener.Expect("onRequestProduceAudioTone", typeof(ContactlessStatusTone));
            Assert.Null(listener.Next(500, "onReturnUpdateTerminalSettingResult", typeof(TerminalSettingStatus)));
        }

        [Fact]
        public void APublicCapkMakesAKeyRecordTheWisepadEngineTakes()
        {
            // updateCAPK itself never returns: TlvCodec.EncodeLength pads the RID's length with a hidden string.
            CAPK capk = new CAPK { location = "01", rid = "A000000003", index = "92", exponent = "03", modulus = "C0FFEE", checksum = new string('1', 40), size = "1231" };
            Assert.True(MessageCodec.IsValidCardRecord(DataConverter.toLibraryType(capk)));
        }

        [Fact]
        public void BarcodeModulesAreRepeatedAcrossTheLineAndPackedEightToAByte()
        {
            MethodInfo frame = typeof(BBDeviceController).GetMethod("BuildBarcodeFrame", BindingFlags.NonPublic | BindingFlags.Static);
            // 12 modules repeat 32 times to fill 384 dots: 48 bytes after the 3-byte header, the
            // height and the bit count (low byte first).
            byte[] line = (byte[])frame.Invoke(null, new object[] { "110100111000", 50 });
            Assert.Equal(new byte[] { 50, 0x80, 0x01 }, line.Skip(3).Take(3));
            Assert.Equal(48, line.Length - 6);
            // Each module fills 32 bits: "1", "1", "0" are 4 bytes of FF, 4 more, then 4 of 00.
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 8).Concat(Enumerable.Repeat((byte)0x00, 4)), line.Skip(6).Take(12));
        }

        [Fact]
        public void BarcodeDataOutsideTheSymbologyOrTooWideGivesNull()
        {
            Dictionary<string, string> barcode = new Dictionary<string, string> {
                { Key(-1170984185), "RÉÇU" }, { Key(-1170984145), "60" }, { Key(-1170984141), Key(-1170984051) } };
            Assert.Null(BBDeviceController.getBarcodeCommand(barcode));
            barcode[Key(-1170984185)] = new string('A', 40);   // 40 Code 128 symbols: more than 384 modules
            Assert.Null(BBDeviceController.getBarcodeCommand(barcode));
            barcode[Key(-1170984145)] = "sixty";
            Assert.Null(BBDeviceController.getBarcodeCommand(barcode));
        }
    }
}
