using System;
using System.Collections.Generic;
using System.Reflection;
using global::Lorbetix.BBDevice.ClassicDesktop;
using global::Lorbetix.ValsaVel.ClassicDesktop;
using Xunit;

namespace Tests.Lorbetix
{
    /// <summary>
    /// The device, account, display and LED jobs through the session manager ("tlv") and, where
    /// the facade sends them through DeviceController's host, on USB group 2 ("usb2").
    /// </summary>
    [Collection("UsbHid")]
    public class SessionManagerDeviceTests : Facade
    {
        /// <summary>
        /// Each route runs the same steps and must give the same answers; the first argument of
        /// each result is its success flag.
        /// </summary>
        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void TheReaderIsHereResetsAndEntersStandby(string route)
        {
            Connect(route);
            controller.isDeviceHere();
            // Expect returns the callback's arguments in order, so [0] is the first parameter of
            // the named callback.
            Assert.Equal(true, listener.Expect("onDeviceHere", typeof(bool))[0]);
            controller.resetDevice();
            Assert.Equal(true, listener.Expect("onDeviceReset", typeof(bool), typeof(DeviceResetReason))[0]);
            controller.enterStandbyMode();
            listener.Expect("onEnterStandbyMode");
        }

        [Fact]
        public void TheReaderPowersDown()
        {
            Connect("tlv");
            controller.powerDown();
            listener.Expect("onPowerDown");
        }

        [Fact]
        public void AccountSelectionIsEnabledCanceledAndDisabledOnce()
        {
            Connect("tlv");
            // Selection has to be enabled before the select, cancel and disable steps below mean
            // anything.
            controller.enableAccountSelection(new Dictionary<string, object> { { Key(-1170954262), "0102" } });
            Assert.Equal(true, listener.Expect("onReturnEnableAccountSelectionResult", typeof(bool))[0]);
            controller.selectAccountType(1);
            // Selecting a type here ends in onError, not in a selection result; only its arrival
            // is checked.
            listener.Expect("onError", typeof(Error), typeof(string));
            controller.cancelSelectAccountType();
            // A cancel reports CANCEL with a zero type.
            Assert.Equal(new object[] { AccountSelectionResult.CANCEL, 0 }, listener.Expect("onReturnAccountSelectionResult", typeof(AccountSelectionResult), typeof(int)));
            controller.disableAccountSelection();
            Assert.Equal(true, listener.Expect("onReturnDisableAccountSelectionResult", typeof(bool))[0]);
            // A second disable with nothing enabled answers false, so disabling succeeds once per
            // enable.
            controller.disableAccountSelection();
            Assert.Equal(false, listener.Expect("onReturnDisableAccountSelectionResult", typeof(bool))[0]);
        }

        [Fact]
        public void DisplayStringAndLeds()
        {
            Connect("tlv");
            controller.updateDisplayString(new Dictionary<string, string> { { "DF8400", "414243" } });
            Assert.Equal(new object[] { true, "" }, listener.Expect("onReturnUpdateDisplayStringResult", typeof(bool), typeof(string)));
            controller.controlLED(Leds());
            // The LED call answers false with an empty message while the display update answers
            // true; both outcomes are pinned.
            Assert.Equal(new object[] { false, "" }, listener.Expect("onReturnControlLEDResult", typeof(bool), typeof(string)));
        }

        [Fact]
        public void GroupTwoDeviceInfoIsMergedOnce()
        {
            Connect("usb2");
            controller.getDeviceInfo(new List<string> { FieldKeys.box, FieldKeys.boy });
            // Two fields are asked for, yet exactly one merged map comes back.
            Dictionary<string, string> info = (Dictionary<string, string>)listener.Expect("onReturnDeviceInfo", typeof(Dictionary<string, string>))[0];
            // 51 is the first reply's alone, 439 the status reply's; 441 stands in both, with the later value.
            Assert.True(info.ContainsKey(CardReaderController.Parsed(Key(51))));
            Assert.Equal("00", info[CardReaderController.Parsed(Key(439))]);
            Assert.Equal("00", info[CardReaderController.Parsed(Key(441))]);
            // No second onReturnDeviceInfo may arrive within 1000 ms, so the replies are merged
            // before the single callback.
            Assert.Null(listener.Next(1000, "onReturnDeviceInfo", typeof(Dictionary<string, string>)));
            // Without a field list the answer is still a single callback.
            controller.getDeviceInfo();
            info = (Dictionary<string, string>)listener.Expect("onReturnDeviceInfo", typeof(Dictionary<string, string>))[0];
            Assert.Equal("00", info[CardReaderController.Parsed(Key(439))]);
            Assert.Null(listener.Next(1000, "onReturnDeviceInfo", typeof(Dictionary<string, string>)));
        }

        [Fact]
        public void GroupTwoRawCommandAnswersTheInternalListener()
        {
            Listener<InternalListener> internals = new Listener<InternalListener>();
            // The raw command's answer goes to this internal listener, not the ordinary one, so it
            // is set before connecting.
            controller.internalListener = internals.Proxy;
            Connect("usb2");
            // A frame the reader answers with a value for each tag of its T85 list (9F36).
            controller.internalFunction3("7E00490009DF8080808055029F361F");
            // The reply text is compared verbatim, including its leading tag.
            Assert.Equal(new object[] { true, "9F36055639463336" }, internals.Expect("onInternalFunction1", typeof(bool), typeof(string)));
        }
    

        [Theory]
        [InlineData("tlv")]
        [InlineData("usb2")]
        public void TheAmountSetGoesOutWithTheNextEmvRunUnlessCanceled(string route)
        {
            Connect(route);
            // The same map is reused below, so each call that must not keep it gets a copy.
            Dictionary<string, object> amount = new Dictionary<string, object> { { Key(-1170985486), "12.35" }, { Key(-1170988524), "0840" }, { Key(-1170985596), TransactionType.GOODS } };
            // Without an exponent the currency's is looked up in a hidden table.
            Assert.False(controller.setAmount(new Dictionary<string, object>(amount)));
            Assert.Equal(Error.INPUT_INVALID, listener.Expect("onError", typeof(Error), typeof(string))[0]);
            amount[Key(-1170987957)] = "2";
            Assert.True(controller.setAmount(new Dictionary<string, object>(amount)));
            // The amount set before this run goes out with it.
            Assert.Equal(TransactionResult.DECLINED, EmvRun(0));   // the reader declines an odd amount
            Assert.True(controller.setAmount(amount));
            // After the cancel the next run goes out without the set amount, and the reader
            // approves it.
            controller.cancelSetAmount();
            Assert.Equal(TransactionResult.APPROVED, EmvRun(0));
        }

        [Fact]
        public void EachResultClearsTheBusyMark()
        {
            Connect("tlv");
            // deviceState is a private static field read by reflection; renaming it or making it
            // an instance field breaks this test.
            DeviceState state = (DeviceState)typeof(BBDeviceController).GetField("deviceState", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // resetDevice and updateDisplayString mark the device busy themselves; the others are marked here.
            Clears(state, false, controller.resetDevice, "onDeviceReset", typeof(bool), typeof(DeviceResetReason));
            Clears(state, false, () => controller.updateDisplayString(new Dictionary<string, string> { { "DF8400", "41" } }), "onReturnUpdateDisplayStringResult", typeof(bool), typeof(string));
            // Jobs that don't mark the device busy get a mark first, so a clear proves their
            // result handler clears it.
            Clears(state, true, controller.isDeviceHere, "onDeviceHere", typeof(bool));
            Clears(state, true, () => controller.enableAccountSelection(new Dictionary<string, object>()), "onReturnEnableAccountSelectionResult", typeof(bool));
            Clears(state, true, () => controller.selectAccountType(0), "onError", typeof(Error), typeof(string));
            Clears(state, true, controller.cancelSelectAccountType, "onReturnAccountSelectionResult", typeof(AccountSelectionResult), typeof(int));
            Clears(state, true, controller.disableAccountSelection, "onReturnDisableAccountSelectionResult", typeof(bool));
            Clears(state, true, () => controller.controlLED(Leds()), "onReturnControlLEDResult", typeof(bool), typeof(string));
            Clears(state, true, controller.enterStandbyMode, "onEnterStandbyMode");
            Clears(state, true, controller.powerDown, "onPowerDown");
            // The reader refuses the amount confirmation's flag: its values are hidden stand-ins.
            Clears(state, true, () => controller.setAmountConfirmResult(false), "onError", typeof(Error), typeof(string));
        }

        /// <summary>One LED on, numbered from 1, after the count entry.</summary>
        private static Dictionary<string, object> Leds()
        {
            return new Dictionary<string, object> { { Key(-1170957961), "01" }, { Key(-1170989783) + "1", new Dictionary<string, object> { { Key(-1170989786), LEDMode.ON } } } };
        }

        /// <summary>
        /// mark sets a pending command before the job; the check after the result must then find
        /// the device idle.
        /// </summary>
        private void Clears(DeviceState state, bool mark, Action job, string result, params Type[] parameters)
        {
            if (mark)
            {
                // The reset command serves only as a pending mark; any command would do.
                state.SetCommand(DeviceState.DeviceCommand.U_RESET_DEVICE);
            }
            job();
            listener.Expect(result, parameters);
            // The result name is the assertion message, so a failure names the job that left the
            // device busy.
            Assert.False(state.IsBusy(), result);
        }
    }
}
