/*
 * Turns reports from the reader layer into calls on the application's listeners. The power, reset,
 * standby and audio reports write a CALLBACK log line, clear the pending command in deviceState
 * and then start a new thread. That thread runs either a private Raise or Handle method or the Run
 * method of a small context object that holds the call's arguments. The terminal-setting update
 * moves through HandleStateReply and HandlePinEntryFlag in turn, and the two share the step kept
 * in deviceState and the flag kept by DeviceInfoProvider. Print results and reprint prompts take
 * the same static lock, internal reports go to listener, and the other callbacks go to
 * ControllerListener.
 */
using Lorbetix.ValsaVel.ClassicDesktop;
namespace Lorbetix.BBDevice.ClassicDesktop
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Security.Cryptography;
    using Microsoft.Win32;
    using System.Linq;
    public partial class BBDeviceController
    {
        /// <summary>
        /// Logs the press, then raises onPowerButtonPressed on a new thread, so the calling thread
        /// returns without waiting for the application's handler.
        /// </summary>
        internal void NotifyPowerButtonPressed()
        {
            // The log tag joins the table string that starts every callback log in this file with
            // this event's own table string, through CommandNames.Separator; this report has no
            // message text.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170993779), string.Empty, LogCategory.CALLBACK);
            // No state change here: a power button press may arrive while a command is still in
            // progress and must not cancel it.
            new System.Threading.Thread(new System.Threading.ThreadStart(this.RaisePowerButtonPressed)).Start();
        }
        /// <summary>
        /// Builds the arguments for onDeviceReset, relabels an answer to the app's own reset
        /// command, logs the reason that will be reported, clears the command and calls the
        /// listener on a new thread. Example: with RESET_DEVICE pending and reason DEVICE_RESET the
        /// listener gets APP_RESET_DEVICE; with any other pending command the same reason arrives
        /// unchanged.
        /// </summary>
        internal void NotifyDeviceReset(bool success, DeviceResetReason reason)
        {
            // The pending command is read in the check below, before the ChangeState call further
            // down clears it; if the clear came first, the APP_RESET_DEVICE relabelling could
            // never happen.
            DeviceResetContext context = new DeviceResetContext();
            context.Controller = this;
            context.Success = success;
            // When the app itself issued the reset command, a plain device reset is reported as an
            // app-initiated reset so the listener can tell its own reset from a spontaneous one.
            if (deviceState.GetCommand() == DeviceState.DeviceCommand.RESET_DEVICE && reason == DeviceResetReason.DEVICE_RESET)
            {
                // Only this pair of command and reason is relabelled; a RESET_DEVICE command with
                // any other reason keeps that reason.
                context.Reason = DeviceResetReason.APP_RESET_DEVICE;
            }
            else
            {
                // Any other pair passes through as sent, so a RECOVERY_ATTEMPT reason, for
                // instance, reaches the listener as RECOVERY_ATTEMPT.
                context.Reason = reason;
            }
            // The log shows the reason after relabelling, so the logged line matches what the
            // listener receives rather than what the reader sent.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170993750), StringTable.Get(-1170987579) + context.Success.ToString() + StringTable.Get(-1170993742) + context.Reason, LogCategory.CALLBACK);
            // The state is cleared before the listener thread starts, so a listener that issues a
            // new command from onDeviceReset is not rejected as busy by the finished command.
            deviceState.ChangeState();
            // Listener callbacks run on a fresh thread each time, so the device-reading thread is
            // never blocked by application code; the callbacks can therefore arrive out of order
            // relative to each other.
            new System.Threading.Thread(new System.Threading.ThreadStart(context.Run)).Start();
        }
        /// <summary>
        /// Logs entry to standby, drops the pending command and raises onEnterStandbyMode on a new
        /// thread.
        /// </summary>
        internal void NotifyStandbyEntered()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170993724), string.Empty, LogCategory.CALLBACK);
            // Entering standby ends any pending command, so the state is reset before the listener
            // is told.
            deviceState.ChangeState();
            // A command that the application issues from onEnterStandbyMode finds the state
            // already cleared, because the clear above runs before this thread starts.
            new System.Threading.Thread(new System.Threading.ThreadStart(this.RaiseStandbyMode)).Start();
        }
        /// <summary>
        /// Logs the audio event, drops the pending command and hands the link decision to
        /// HandleAudioState on its own thread, where a disconnect or a device open cannot hold up
        /// the caller.
        /// </summary>
        internal void ReportAudioStatus()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170993693), string.Empty, LogCategory.CALLBACK);
            // The current command is dropped before the link is handled, because HandleAudioState
            // may disconnect or reopen the device.
            deviceState.ChangeState();
            // HandleAudioState reads the link phase when its thread runs, not when this report
            // arrived, so a phase set in between decides what is done.
            new System.Threading.Thread(new System.Threading.ThreadStart(this.HandleAudioState)).Start();
        }
        /// <summary>
        /// Drives the terminal-setting update as a small state machine: step 0 stops the current
        /// operation and moves to step 1, step 1 is handled in HandlePinEntryFlag, and step 2
        /// reports the outcome. Any other command or step just clears the state.
        /// </summary>
        internal void HandleStateReply(int reply)
        {
            // The full update runs as follows: a reply at step 0 moves to step 1 and stops the
            // operation; the flag reply then reaches HandlePinEntryFlag at step 1, which stores
            // the flag, moves to step 2 and sends the next request; the reply to that request
            // lands here at step 2 and is reported.
            if (deviceState.GetCommand() == DeviceState.DeviceCommand.UPDATE_TERMINAL_SETTING)
            {
                if (deviceState.GetStep() == 0)
                {
                    // The step must be advanced before StopOperation, because stopping can lead
                    // straight into the next reply, which must see step 1.
                    deviceState.ChangeState(DeviceState.DeviceCommand.UPDATE_TERMINAL_SETTING, 1);
                    // Returning here keeps step 1 in place; falling through would reach a
                    // ChangeState call that clears it.
                    this.StopOperation();
                    return;
                }
                // Step 2 is set only by HandlePinEntryFlag, after it has saved the flag that is
                // read just below.
                if (deviceState.GetStep() == 2)
                {
                    // The flag stored at step 1 decides whether the setting update is reported as
                    // success or as an access refusal.
                    if (this.DeviceInfoProvider.GetIsEnabled())
                    {
                        this.ReportSettingStatus(TerminalSettingStatus.SUCCESS);
                    }
                    else
                    {
                        this.ReportSettingStatus(TerminalSettingStatus.TAG_NOT_ALLOWED_TO_ACCESS);
                    }
                    // The state is cleared only after the result is reported, so a reply racing in
                    // during reporting still sees UPDATE_TERMINAL_SETTING and is not taken for a
                    // new command.
                    deviceState.ChangeState();
                    // Returning skips the clear at the end of the method, which serves commands
                    // other than the update.
                    return;
                }
                // Steps 1 and above 2 are not expected here; clearing keeps a stray reply from
                // leaving the controller stuck in the update.
                deviceState.ChangeState();
                return;
            }
            // Any other pending command is simply ended by this reply, and no listener is told of
            // it here.
            deviceState.ChangeState();
        }
        /// <summary>
        /// Step 1 of the terminal-setting update: the flag is saved for step 2, then the next
        /// queued request is sent. Outside step 1 the reply ends the command.
        /// </summary>
        internal void HandlePinEntryFlag(bool enabled)
        {
            // This is the same command check as in HandleStateReply: outside the update, a flag
            // reply ends whatever command was pending.
            if (deviceState.GetCommand() == DeviceState.DeviceCommand.UPDATE_TERMINAL_SETTING)
            {
                if (deviceState.GetStep() == 1)
                {
                    // The flag is stored on DeviceInfoProvider rather than in a local, because
                    // HandleStateReply reads it back at step 2, when a later reply arrives.
                    this.DeviceInfoProvider.SetIsEnabled(enabled);
                    // The step is advanced before SendNext so that the reply to the next request
                    // is handled as step 2.
                    deviceState.ChangeState(DeviceState.DeviceCommand.UPDATE_TERMINAL_SETTING, 2);
                    this.sessionManager.SendNext();
                    // Returning leaves the command at step 2, so the update stays pending until
                    // that reply comes in.
                    return;
                }
                // A flag that arrives at step 0 or step 2 is out of order, so the update is
                // abandoned with no result reported and the stored flag left as it was.
                deviceState.ChangeState();
                return;
            }
            deviceState.ChangeState();
        }
        /// <summary>
        /// Deliberately accepts and ignores the value.
        /// </summary>
        internal void HandleNoOp(string value)
        {
        }
        /// <summary>
        /// Writes a response map with object values to the log, its text made by
        /// DataConverter.DictionaryToString; the string-valued overload below uses
        /// DictionaryHelper2.Describe instead. Neither overload forwards the map to a listener.
        /// </summary>
        internal void LogResponse(System.Collections.Generic.Dictionary<string, object> response)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170988668) + FieldKeys.ResponseLabel + StringTable.Get(-1170981385), StringTable.Get(-1170983980) + DataConverter.DictionaryToString(response), LogCategory.CALLBACK);
        }
        /// <summary>
        /// Uses the same tag and message prefix as the overload above, so both kinds of map look
        /// alike in the log.
        /// </summary>
        internal void LogResponse(System.Collections.Generic.Dictionary<string, string> response)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170988668) + FieldKeys.ResponseLabel + StringTable.Get(-1170981385), StringTable.Get(-1170983980) + DictionaryHelper2.Describe(response), LogCategory.CALLBACK);
        }
        /// <summary>
        /// These internal callbacks go to listener rather than ControllerListener and are skipped
        /// when listener is null; see InternalFunctionContext.
        /// </summary>
        internal void InvokeInternalFunction1Async(bool success, string message)
        {
            // Each call gets a new context and a new thread, so two reports made in quick
            // succession run on separate threads and may reach listener in either order.
            InternalFunctionContext context = new InternalFunctionContext();
            context.Controller = this;
            context.Success = success;
            context.Message = message;
            new System.Threading.Thread(new System.Threading.ThreadStart(context.Run)).Start();
        }
        /// <summary>
        /// The map itself is handed on, not a copy, so changes made to it after this call can show
        /// up in what onInternalFunction2 receives.
        /// </summary>
        internal void NotifyInternalFunction2Async(System.Collections.Generic.Dictionary<string, string> data)
        {
            InternalFunction2Context context = new InternalFunction2Context();
            context.Controller = this;
            context.Data = data;
            new System.Threading.Thread(new System.Threading.ThreadStart(context.Run)).Start();
        }
        /// <summary>
        /// Forwards to QueryDeviceStatus with no arguments and writes no log line.
        /// </summary>
        private void ForwardBatchRequest()
        {
            this.QueryDeviceStatus();
        }
        /// <summary>
        /// Relays the Bluetooth connection to ControllerListener; unlike the disconnect below, it
        /// leaves the link phase as it is.
        /// </summary>
        private void RaiseBtConnected()
        {
            this.ControllerListener.onBTConnected();
        }
        /// <summary>
        /// Stops the Bluetooth link through PlainChannel; it neither reads nor reports any battery
        /// state.
        /// </summary>
        private void RunBatteryCheck()
        {
            this.PlainChannel.StopBluetooth();
        }
        /// <summary>
        /// Reports success with a fixed table text to listener, calling it directly with no null
        /// check.
        /// </summary>
        private void RaiseInternalReady()
        {
            this.listener.onInternalFunction1(true, StringTable.Get(-1170996735));
        }
        /// <summary>
        /// Ends the session through sessionManager.FinalizeSession; no listener is told of it here.
        /// </summary>
        private void RunSessionFinalize()
        {
            this.sessionManager.FinalizeSession();
        }
        /// <summary>
        /// Sets the phase to NONE, then tells ControllerListener that the Bluetooth link is gone.
        /// </summary>
        private void RaiseBtDisconnected()
        {
            // The link phase is reset before the listener hears of the disconnect, so a reconnect
            // started from the callback sees no active link.
            this.SetConnectionPhase(LinkState.NONE);
            this.ControllerListener.onBTDisconnected();
        }
        /// <summary>
        /// Relays the USB connection and leaves the link phase untouched.
        /// </summary>
        private void RaiseUsbConnected()
        {
            this.ControllerListener.onUsbConnected();
        }
        private void RaiseUsbDisconnected()
        {
            // Same ordering as the Bluetooth disconnect: phase first, then callback.
            this.SetConnectionPhase(LinkState.NONE);
            this.ControllerListener.onUsbDisconnected();
        }
        /// <summary>
        /// An unsupported state is not reported to the listener; instead the link is dropped
        /// through DisconnectInternal, as is done below for an invalid command or an invalid mode.
        /// </summary>
        private void RaiseUnsupportedState()
        {
            this.DisconnectInternal();
        }
        /// <summary>
        /// Relays to ControllerListener with no arguments, as do the request relays that follow.
        /// </summary>
        private void RaiseDisplayingPrompt()
        {
            this.ControllerListener.onDeviceDisplayingPrompt();
        }
        private void RaiseRequestKeypad()
        {
            this.ControllerListener.onRequestKeypadResponse();
        }
        private void RaiseRequestAccountType()
        {
            this.ControllerListener.onRequestSelectAccountType();
        }
        private void RaiseRequestAmount()
        {
            this.ControllerListener.onRequestSetAmount();
        }
        /// <summary>
        /// The source is fixed to PHONE here, while PinEntryRequestContext passes on whatever
        /// source it was given.
        /// </summary>
        private void RaiseRequestPinFromPhone()
        {
            this.ControllerListener.onRequestPinEntry(PinEntrySource.PHONE);
        }
        private void RaiseRequestTerminalTime()
        {
            this.ControllerListener.onRequestTerminalTime();
        }
        private void RaiseRequestClearDisplay()
        {
            this.ControllerListener.onRequestClearDisplay();
        }
        private void RaiseRequestFinalConfirm()
        {
            this.ControllerListener.onRequestFinalConfirm();
        }
        /// <summary>
        /// Handled the same way as an unsupported state: the link is dropped and no callback is
        /// raised.
        /// </summary>
        private void RaiseInvalidCommand()
        {
            this.DisconnectInternal();
        }
        private void RaiseInvalidMode()
        {
            this.DisconnectInternal();
        }
        /// <summary>
        /// Print cancel and print end do not take lockObject, so they can reach the listener while
        /// a print result or a reprint prompt holds it.
        /// </summary>
        private void RaisePrintCancelled()
        {
            this.ControllerListener.onPrintDataCancelled();
        }
        private void RaisePrintEnd()
        {
            this.ControllerListener.onPrintDataEnd();
        }
        /// <summary>
        /// Holds the same lock as PrintResultContext, so a reprint prompt and a print result never
        /// reach the listener at the same time.
        /// </summary>
        private void RaiseWaitingReprint()
        {
            // lockObject is reached as BBDeviceController.lockObject from the nested
            // PrintResultContext, so it is static and shared by every controller instance.
            lock (lockObject)
            {
                this.ControllerListener.onWaitingReprintOrPrintNext();
            }
        }
        private void RaiseSessionInitialized()
        {
            this.ControllerListener.onSessionInitialized();
        }
        private void RaiseRequestStartEmv()
        {
            this.ControllerListener.onRequestStartEmv();
        }
        private void RaisePowerDown()
        {
            this.ControllerListener.onPowerDown();
        }
        private void RaisePowerButtonPressed()
        {
            this.ControllerListener.onPowerButtonPressed();
        }
        /// <summary>
        /// NotifyStandbyEntered starts this after it has cleared the pending command.
        /// </summary>
        private void RaiseStandbyMode()
        {
            this.ControllerListener.onEnterStandbyMode();
        }
        /// <summary>
        /// Chooses by the current link: Bluetooth and USB links are dropped, a running audio link
        /// is stopped, and a pending audio link is opened. With no link phase set, nothing happens.
        /// </summary>
        private void HandleAudioState()
        {
            // Bluetooth and USB links end the same way. USB is the same member as Usb and UsbHid,
            // but BLUETOOTH and Ble are separate members, so a Ble link, like Serial, UsbOtg or
            // MagOnly, matches no branch and is left alone.
            if (this.GetConnectionPhase() == LinkState.BLUETOOTH)
            {
                this.DisconnectInternal();
            }
            else if (this.GetConnectionPhase() == LinkState.USB)
            {
                this.DisconnectInternal();
            }
            else if (this.GetConnectionPhase() == LinkState.AUDIO)
            {
                // A running audio link is stopped through stopAudio rather than dropped through
                // DisconnectInternal.
                this.stopAudio();
            }
            else if (this.GetConnectionPhase() == LinkState.AUDIO_PENDING)
            {
                this.OpenDevice();
            }
        }
        /// <summary>
        /// Each context class carries the arguments for one listener call so it can be run through
        /// a parameterless ThreadStart on its own thread.
        /// </summary>
        private sealed class PendingRequestContext
        {
            public string Text;
            public BBDeviceController Controller;
        }
        /// <summary>
        /// Carries the success flag and reply map for onReturnEncryptDataResult. Run dereferences
        /// Controller, so it must be set before the thread starts, as in the contexts below.
        /// </summary>
        private sealed class EncryptDataContext
        {
            public bool Success;
            public System.Collections.Generic.Dictionary<string, string> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnEncryptDataResult(this.Success, this.Data);
            }
        }
        /// <summary>
        /// The PIN entry result and its tag map, passed together to onReturnPinEntryResult.
        /// </summary>
        private sealed class PinEntryResultContext
        {
            public PinEntryResult Result;
            public System.Collections.Generic.Dictionary<string, string> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnPinEntryResult(this.Result, this.Data);
            }
        }
        /// <summary>
        /// Holds one status per setting key plus an overall flag for
        /// onReturnUpdateWiFiSettingsResult; GprsSettingsResultContext has the same shape.
        /// </summary>
        private sealed class WiFiSettingsResultContext
        {
            public bool Success;
            public System.Collections.Generic.Dictionary<string, TerminalSettingStatus> Statuses;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnUpdateWiFiSettingsResult(this.Success, this.Statuses);
            }
        }
        /// <summary>
        /// Carries only the prompt result; no data map goes with it.
        /// </summary>
        private sealed class DisplayPromptContext
        {
            public DisplayPromptResult Result;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnDisplayPromptResult(this.Result);
            }
        }
        /// <summary>
        /// The phone entry result and the number as text, for onReturnPhoneNumber.
        /// </summary>
        private sealed class PhoneNumberContext
        {
            public PhoneEntryResult Result;
            public string PhoneNumber;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnPhoneNumber(this.Result, this.PhoneNumber);
            }
        }
        /// <summary>
        /// Carries a single success flag for removing a CAPK.
        /// </summary>
        private sealed class RemoveCapkContext
        {
            public bool Success;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnRemoveCAPKResult(this.Success);
            }
        }
        /// <summary>
        /// The APDU result map has object values, unlike the string maps of the encrypt and PIN
        /// contexts.
        /// </summary>
        private sealed class ApduResultContext
        {
            public bool Success;
            public System.Collections.Generic.Dictionary<string, object> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnApduResult(this.Success, this.Data);
            }
        }
        /// <summary>
        /// The contactless status that the listener is asked to show as an LED indicator.
        /// </summary>
        private sealed class LedIndicatorContext
        {
            public ContactlessStatus Status;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onRequestDisplayLEDIndicator(this.Status);
            }
        }
        /// <summary>
        /// Makes the same call as ErrorNotifyContext and ErrorHandlerContext.ReportError; none of
        /// them maps the error before passing it on.
        /// </summary>
        private sealed class ErrorContext
        {
            public Error ErrorCode;
            public string Message;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onError(this.ErrorCode, this.Message);
            }
        }
        /// <summary>
        /// Reason holds the value after the relabelling in NotifyDeviceReset, not necessarily the
        /// one the reader sent.
        /// </summary>
        private sealed class DeviceResetContext
        {
            public bool Success;
            public DeviceResetReason Reason;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onDeviceReset(this.Success, this.Reason);
            }
        }
        private sealed class DeviceInfoParamContext
        {
            public string Value;
            public BBDeviceController Controller;
        }
        /// <summary>
        /// Keys decides which entries of Info reach the listener through FilterDictionary, and Run
        /// edits Info in place.
        /// </summary>
        private sealed class DeviceInfoContext
        {
            public System.Collections.Generic.Dictionary<string, string> Info;
            public System.Collections.Generic.List<string> Keys;
            public BBDeviceController Controller;
            internal void Run()
            {
                // The hidden key is removed from Info itself rather than from a copy, so it is
                // absent from the log below and from anything else still holding this dictionary.
                if (DictionaryHelper2.ContainsKey(this.Info, FieldKeys.HiddenInfoKey))
                {
                    DictionaryHelper2.Remove(this.Info, FieldKeys.HiddenInfoKey);
                }
                // The listener gets only the requested keys, while the log shows the whole
                // remaining dictionary.
                System.Collections.Generic.Dictionary<string, string> filtered = this.Controller.FilterDictionary(this.Info, this.Keys);
                Logger3.Log(StringTable.Get(-1170981860) + CommandNames.Separator + StringTable.Get(-1170981868), StringTable.Get(-1170981837) + DictionaryHelper2.Describe(this.Info), LogCategory.CALLBACK);
                this.Controller.ControllerListener.onReturnDeviceInfo(filtered);
            }
        }
        /// <summary>
        /// Run holds the static lock for the whole listener call.
        /// </summary>
        private sealed class PrintResultContext
        {
            public PrintResult Result;
            public BBDeviceController Controller;
            internal void Run()
            {
                // Serialised with RaiseWaitingReprint through the shared static lock; a listener
                // that blocks inside this callback also holds back reprint prompts.
                lock (BBDeviceController.lockObject)
                {
                    this.Controller.ControllerListener.onReturnPrintResult(this.Result);
                }
            }
        }
        /// <summary>
        /// The success flag and message of a display-string update.
        /// </summary>
        private sealed class DisplayStringContext
        {
            public bool Success;
            public string Message;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnUpdateDisplayStringResult(this.Success, this.Message);
            }
        }
        /// <summary>
        /// The function key that the reader reported.
        /// </summary>
        private sealed class FunctionKeyContext
        {
            public FunctionKey Key;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnFunctionKey(this.Key);
            }
        }
        /// <summary>
        /// The EMV card data arrives as one text together with a success flag.
        /// </summary>
        private sealed class EmvCardDataContext
        {
            public bool Success;
            public string Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnEmvCardDataResult(this.Success, this.Data);
            }
        }
        /// <summary>
        /// The report list as a string map, for onReturnEmvReportList.
        /// </summary>
        private sealed class EmvReportListContext
        {
            public System.Collections.Generic.Dictionary<string, string> Reports;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnEmvReportList(this.Reports);
            }
        }
        /// <summary>
        /// The kind of amount input that the listener is asked for.
        /// </summary>
        private sealed class OtherAmountContext
        {
            public AmountInputType InputType;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onRequestOtherAmount(this.InputType);
            }
        }
        /// <summary>
        /// The tone that the listener is asked to play for a contactless status.
        /// </summary>
        private sealed class AudioToneContext
        {
            public ContactlessStatusTone Tone;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onRequestProduceAudioTone(this.Tone);
            }
        }
        /// <summary>
        /// A session error can be reported in two ways: ReportInternal sends a table text to
        /// listener, and ReportError sends the code and the message to ControllerListener.
        /// </summary>
        private sealed class SessionErrorContext
        {
            public SessionError ErrorCode;
            public string Message;
            public BBDeviceController Controller;
            /// <summary>
            /// Maps only four session codes to internal messages; any other code produces no call.
            /// </summary>
            internal void ReportInternal()
            {
                // Every branch passes true, so the codes are told apart only by their table text,
                // and listener is called without a null check.
                if (this.ErrorCode == SessionError.SESSION_NOT_INITIALIZED)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981478));
                }
                else if (this.ErrorCode == SessionError.OK)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981448));
                }
                else if (this.ErrorCode == SessionError.INVALID_SESSION)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981436));
                }
                else if (this.ErrorCode == SessionError.INVALID_VENDOR_TOKEN)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981398));
                }
            }
            /// <summary>
            /// Passes Message along, which ReportInternal drops.
            /// </summary>
            internal void ReportError()
            {
                this.Controller.ControllerListener.onSessionError(this.ErrorCode, this.Message);
            }
        }
        private sealed class InternalFunctionContext
        {
            public bool Success;
            public string Message;
            public BBDeviceController Controller;
            internal void Run()
            {
                // listener is optional, unlike ControllerListener, so it is checked for null; the
                // other internal reports in this file call it without a check.
                if (this.Controller.listener != null)
                {
                    this.Controller.listener.onInternalFunction1(this.Success, this.Message);
                }
            }
        }
        private sealed class CheckCardModeContext
        {
            public CheckCardMode Mode;
            public BBDeviceController Controller;
        }
        /// <summary>
        /// TransactionContext further down makes the same call with the same field.
        /// </summary>
        private sealed class TransactionResultContext
        {
            public TransactionResult Result;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnTransactionResult(this.Result);
            }
        }
        /// <summary>
        /// The amount data map for onReturnAmount.
        /// </summary>
        private sealed class AmountContext
        {
            public System.Collections.Generic.Dictionary<string, string> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnAmount(this.Data);
            }
        }
        /// <summary>
        /// The AID read result, with object values.
        /// </summary>
        private sealed class ReadAidContext
        {
            public System.Collections.Generic.Dictionary<string, object> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnReadAIDResult(this.Data);
            }
        }
        /// <summary>
        /// The success flag for enabling account selection.
        /// </summary>
        private sealed class EnableAccountSelectionContext
        {
            public bool Success;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnEnableAccountSelectionResult(this.Success);
            }
        }
        /// <summary>
        /// The card number as text, with a success flag.
        /// </summary>
        private sealed class EmvCardNumberContext
        {
            public bool Success;
            public string CardNumber;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnEmvCardNumber(this.Success, this.CardNumber);
            }
        }
        /// <summary>
        /// A single EMV report as text.
        /// </summary>
        private sealed class EmvReportContext
        {
            public string Report;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnEmvReport(this.Report);
            }
        }
        /// <summary>
        /// Unlike RaiseRequestPinFromPhone, the source comes from whoever fills this context.
        /// </summary>
        private sealed class PinEntryRequestContext
        {
            public PinEntrySource Source;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onRequestPinEntry(this.Source);
            }
        }
        /// <summary>
        /// The data map that the listener is asked to confirm.
        /// </summary>
        private sealed class AmountConfirmContext
        {
            public System.Collections.Generic.Dictionary<string, string> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onRequestAmountConfirm(this.Data);
            }
        }
        /// <summary>
        /// Whether the reader answered as present.
        /// </summary>
        private sealed class DeviceHereContext
        {
            public bool IsHere;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onDeviceHere(this.IsHere);
            }
        }
        /// <summary>
        /// Checks listener for null in the same way as InternalFunctionContext before it calls
        /// onInternalFunction2.
        /// </summary>
        private sealed class InternalFunction2Context
        {
            public System.Collections.Generic.Dictionary<string, string> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                if (this.Controller.listener != null)
                {
                    this.Controller.listener.onInternalFunction2(this.Data);
                }
            }
        }
        private sealed class CheckCardResultContext
        {
            public CheckCardResult Result;
            public System.Collections.Generic.Dictionary<string, string> Data;
            public BBDeviceController Controller;
        }
        /// <summary>
        /// The batch data as one text.
        /// </summary>
        private sealed class BatchDataContext
        {
            public string Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnBatchData(this.Data);
            }
        }
        /// <summary>
        /// The same shape as WiFiSettingsResultContext, sent to the GPRS callback.
        /// </summary>
        private sealed class GprsSettingsResultContext
        {
            public bool Success;
            public System.Collections.Generic.Dictionary<string, TerminalSettingStatus> Statuses;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnUpdateGprsSettingsResult(this.Success, this.Statuses);
            }
        }
        /// <summary>
        /// Builds the result passed to ReportDictionary. A comma-style tag list gives one entry per
        /// tag, each key upper-cased; a single tag keeps its case; an empty tag string uses a
        /// default key. Each entry holds Value on success and the status otherwise, so values are
        /// strings or TerminalSettingStatus.
        /// </summary>
        private sealed class ParseSettingsContext
        {
            /// <summary>
            /// Tags is the tag text asked for, and Status decides whether each entry holds Value or
            /// the status itself.
            /// </summary>
            public string Tags;
            public TerminalSettingStatus Status;
            public string Value;
            public BBDeviceController Controller;
            internal void Run()
            {
                // An empty tag text skips splitting and goes to the default key further down.
                if ((DictionaryHelper2.AreEqual(this.Tags, string.Empty) == false))
                {
                    // A list of one item takes the else branch, which keys on the whole Tags
                    // string rather than on the split item and does not upper-case it: "ab" gives
                    // key ab, while "ab,cd" gives AB and CD.
                    System.Collections.Generic.List<string> tagList = DataConverter.SplitList(this.Tags);
                    // With two or more tags every tag gets the same Value or Status; for example
                    // tags "a,b" with SUCCESS and value "1" give {A:1, B:1}.
                    if (tagList.Count > 1)
                    {
                        System.Collections.Generic.Dictionary<string, object> results = new System.Collections.Generic.Dictionary<string, object>();
                        int index;
                        for (index = 0; (index < tagList.Count); index++)
                        {
                            if (this.Status == TerminalSettingStatus.SUCCESS)
                            {
                                // Upper-casing means two tags differing only in case fall on the
                                // same key; Put decides which one remains.
                                DictionaryHelper2.Put(results, DictionaryHelper2.ItemAt(tagList, index).ToUpper(), this.Value);
                            }
                            else
                            {
                                DictionaryHelper2.Put(results, DictionaryHelper2.ItemAt(tagList, index).ToUpper(), this.Status);
                            }
                        }
                        // The whole map goes out in one call, so the listener sees every tag
                        // together.
                        this.Controller.ReportDictionary(results);
                    }
                    else
                    {
                        System.Collections.Generic.Dictionary<string, object> singleResult = new System.Collections.Generic.Dictionary<string, object>();
                        if (this.Status == TerminalSettingStatus.SUCCESS)
                        {
                            // A single tag is stored as given, with no upper-casing, unlike the
                            // multi-tag branch.
                            DictionaryHelper2.Put(singleResult, this.Tags, this.Value);
                        }
                        else
                        {
                            DictionaryHelper2.Put(singleResult, this.Tags, this.Status);
                        }
                        this.Controller.ReportDictionary(singleResult);
                    }
                }
                else
                {
                    System.Collections.Generic.Dictionary<string, object> defaultResult = new System.Collections.Generic.Dictionary<string, object>();
                    if (this.Status == TerminalSettingStatus.SUCCESS)
                    {
                        // The default key is a fixed table string; the entry holds Value or Status
                        // just as in the tagged branches.
                        DictionaryHelper2.Put(defaultResult, StringTable.Get(-1170981795), this.Value);
                    }
                    else
                    {
                        DictionaryHelper2.Put(defaultResult, StringTable.Get(-1170981795), this.Status);
                    }
                    this.Controller.ReportDictionary(defaultResult);
                }
            }
        }
        /// <summary>
        /// The selection result and the chosen account number.
        /// </summary>
        private sealed class AccountSelectionContext
        {
            public AccountSelectionResult Result;
            public int Account;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnAccountSelectionResult(this.Result, this.Account);
            }
        }
        /// <summary>
        /// One CAPK's detail for onReturnCAPKDetail.
        /// </summary>
        private sealed class CapkDetailContext
        {
            public CAPK Capk;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnCAPKDetail(this.Capk);
            }
        }
        /// <summary>
        /// The application labels that the listener is asked to choose from.
        /// </summary>
        private sealed class SelectApplicationContext
        {
            public System.Collections.Generic.List<string> Applications;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onRequestSelectApplication(this.Applications);
            }
        }
        /// <summary>
        /// Also serves as the Parent of DisplayProgressContext, which reaches the listener through
        /// this context's Controller.
        /// </summary>
        private sealed class DisplaySettingsContext
        {
            public bool Success;
            public string Message;
            public BBDeviceController Controller;
            internal void Run()
            {
                // Progress is forced to 100 before the result so listeners always see a completed
                // progress bar, even if earlier progress reports were missed.
                this.Controller.ControllerListener.onReturnUpdateDisplaySettingsProgress(100.0);
                this.Controller.ControllerListener.onReturnUpdateDisplaySettingsResult(this.Success, this.Message);
            }
        }
        /// <summary>
        /// The battery status for onBatteryLow.
        /// </summary>
        private sealed class BatteryContext
        {
            public BatteryStatus Status;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onBatteryLow(this.Status);
            }
        }
        /// <summary>
        /// The NFC card detect result with an object-valued map.
        /// </summary>
        private sealed class NfcDetectCardContext
        {
            public NfcDetectCardResult Result;
            public System.Collections.Generic.Dictionary<string, object> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnNfcDetectCardResult(this.Result, this.Data);
            }
        }
        private sealed class CheckCardOnlyContext
        {
            public CheckCardResult Result;
            public BBDeviceController Controller;
        }
        /// <summary>
        /// The same call and field as TransactionResultContext.
        /// </summary>
        private sealed class TransactionContext
        {
            public TransactionResult Result;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnTransactionResult(this.Result);
            }
        }
        /// <summary>
        /// Carries statuses per AID with no overall success flag, unlike the WiFi and GPRS updates.
        /// </summary>
        private sealed class AidResultContext
        {
            public System.Collections.Generic.Dictionary<string, TerminalSettingStatus> Statuses;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnUpdateAIDResult(this.Statuses);
            }
        }
        /// <summary>
        /// The GPRS settings read, with a success flag and object values.
        /// </summary>
        private sealed class ReadGprsContext
        {
            public bool Success;
            public System.Collections.Generic.Dictionary<string, object> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnReadGprsSettingsResult(this.Success, this.Data);
            }
        }
        /// <summary>
        /// The success flag for disabling account selection.
        /// </summary>
        private sealed class DisableAccountSelectionContext
        {
            public bool Success;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnDisableAccountSelectionResult(this.Success);
            }
        }
        /// <summary>
        /// The CAPK list as CAPK objects.
        /// </summary>
        private sealed class CapkListContext
        {
            public System.Collections.Generic.List<CAPK> Capks;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnCAPKList(this.Capks);
            }
        }
        /// <summary>
        /// The success flag and tag map of a session key injection.
        /// </summary>
        private sealed class InjectSessionKeyContext
        {
            public bool Success;
            public System.Collections.Generic.Dictionary<string, string> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnInjectSessionKeyResult(this.Success, this.Data);
            }
        }
        private sealed class DisplayProgressContext
        {
            public double Progress;
            /// <summary>
            /// Reaches the controller through the parent settings context, so that parent must have
            /// Controller set before this runs.
            /// </summary>
            public BBDeviceController.DisplaySettingsContext Parent;
            /// <summary>
            /// The progress value goes through unchanged; only DisplaySettingsContext forces it to
            /// 100.
            /// </summary>
            internal void Run()
            {
                this.Parent.Controller.ControllerListener.onReturnUpdateDisplaySettingsProgress(this.Progress);
            }
        }
        /// <summary>
        /// The print index and whether the request is a reprint.
        /// </summary>
        private sealed class PrintDataRequestContext
        {
            public int PrintIndex;
            public bool IsReprint;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onRequestPrintData(this.PrintIndex, this.IsReprint);
            }
        }
        /// <summary>
        /// The success flag and string map of an NFC data exchange.
        /// </summary>
        private sealed class NfcExchangeContext
        {
            public bool Success;
            public System.Collections.Generic.Dictionary<string, string> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnNfcDataExchangeResult(this.Success, this.Data);
            }
        }
        private sealed class ShutdownFlagContext
        {
            public bool Flag;
            public BBDeviceController Controller;
        }
        /// <summary>
        /// The reversal data as one text.
        /// </summary>
        private sealed class ReversalDataContext
        {
            public string Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnReversalData(this.Data);
            }
        }
        /// <summary>
        /// A single status, whereas TerminalSettingsResultContext further down carries one status
        /// per setting.
        /// </summary>
        private sealed class TerminalSettingResultContext
        {
            public TerminalSettingStatus Status;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnUpdateTerminalSettingResult(this.Status);
            }
        }
        /// <summary>
        /// The terminal setting read as an object-valued map, the shape that ParseSettingsContext
        /// builds.
        /// </summary>
        private sealed class ReadTerminalSettingContext
        {
            public System.Collections.Generic.Dictionary<string, object> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnReadTerminalSettingResult(this.Data);
            }
        }
        /// <summary>
        /// The success flag for enabling amount input.
        /// </summary>
        private sealed class InputAmountEnableContext
        {
            public bool Success;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnEnableInputAmountResult(this.Success);
            }
        }
        /// <summary>
        /// The CAPK location as text.
        /// </summary>
        private sealed class CapkLocationContext
        {
            public string Location;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnCAPKLocation(this.Location);
            }
        }
        /// <summary>
        /// The success flag, two texts and a length, passed to onReturnPowerOnIccResult in that
        /// order.
        /// </summary>
        private sealed class PowerOnIccContext
        {
            public bool Success;
            public string FirstValue;
            public string SecondValue;
            public int Length;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnPowerOnIccResult(this.Success, this.FirstValue, this.SecondValue, this.Length);
            }
        }
        /// <summary>
        /// The TLV text sent with the online process request.
        /// </summary>
        private sealed class OnlineProcessContext
        {
            public string Tlv;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onRequestOnlineProcess(this.Tlv);
            }
        }
        /// <summary>
        /// One error with three ways to report it: ReportError, NotifyInternal, and
        /// ReportErrorOrReset, which also uses Command.
        /// </summary>
        private sealed class ErrorHandlerContext
        {
            public Error ErrorCode;
            public string Message;
            public DeviceState.DeviceCommand Command;
            public BBDeviceController Controller;
            internal void ReportError()
            {
                this.Controller.ControllerListener.onError(this.ErrorCode, this.Message);
            }
            /// <summary>
            /// The checks are independent ifs, not else-ifs, but since ErrorCode has one value at
            /// most one call fires. Codes not listed give no internal call.
            /// </summary>
            internal void NotifyInternal()
            {
                // Each listed code sends true with its own table text; Message is not passed on.
                if (this.ErrorCode == Error.COMM_ERROR)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981777));
                }
                if (this.ErrorCode == Error.DEVICE_BUSY)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981751));
                }
                if (this.ErrorCode == Error.INPUT_INVALID)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981733));
                }
                if (this.ErrorCode == Error.UNKNOWN)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981713));
                }
                if (this.ErrorCode == Error.CMD_NOT_AVAILABLE)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981699));
                }
                if (this.ErrorCode == Error.AUDIO_IS_STARTING)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981667));
                }
                if (this.ErrorCode == Error.AUDIO_IS_STOPPING)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981659));
                }
                if (this.ErrorCode == Error.BLUETOOTH_IS_CONNECTING)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981619));
                }
                if (this.ErrorCode == Error.BLUETOOTH_IS_DISCONNECTING)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981589));
                }
                if (this.ErrorCode == Error.FAIL_TO_START_AUDIO)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981558));
                }
                if (this.ErrorCode == Error.FAIL_TO_START_BT)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981548));
                }
                if (this.ErrorCode == Error.FAIL_TO_START_USB)
                {
                    this.Controller.listener.onInternalFunction1(true, StringTable.Get(-1170981518));
                }
            }
            /// <summary>
            /// Picks between a failed reset and a plain error by the command, the code and the
            /// exact message text.
            /// </summary>
            internal void ReportErrorOrReset()
            {
                // A communication error during a reset that carries the reset message is reported
                // as a failed app reset rather than as an error.
                if (((this.Command == DeviceState.DeviceCommand.RESET_DEVICE) && (this.ErrorCode == Error.COMM_ERROR)) && DictionaryHelper2.AreEqual(this.Message, ErrorMessages.DeviceResetMessage))
                {
                    this.Controller.ControllerListener.onDeviceReset(false, DeviceResetReason.APP_RESET_DEVICE);
                }
                else if ((this.ErrorCode == Error.COMM_ERROR) && DictionaryHelper2.AreEqual(this.Message, ErrorMessages.RecoveryAttemptMessage))
                {
                    this.Controller.ControllerListener.onDeviceReset(false, DeviceResetReason.RECOVERY_ATTEMPT);
                }
                else
                {
                    // Anything else, including a COMM_ERROR carrying DeviceResetMessage while no
                    // reset command is pending, goes out as an ordinary onError.
                    this.Controller.ControllerListener.onError(this.ErrorCode, this.Message);
                }
            }
        }
        /// <summary>
        /// The success flag and message of an LED control command.
        /// </summary>
        private sealed class ControlLedContext
        {
            public bool Success;
            public string Message;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnControlLEDResult(this.Success, this.Message);
            }
        }
        private sealed class SessionDataContext
        {
            public bool Success;
            public System.Collections.Generic.Dictionary<string, string> Data;
            public BBDeviceController Controller;
        }
        /// <summary>
        /// Run blocks only its own thread during the delay, so the thread that started it is not
        /// held back.
        /// </summary>
        private sealed class AmountConfirmDelayContext
        {
            public bool Confirmed;
            public BBDeviceController Controller;
            internal void Run()
            {
                // The 100 ms delay gives the listener time to finish handling the amount-confirm
                // request before the result arrives on this separate thread.
                System.Threading.Thread.Sleep(100);
                this.Controller.ControllerListener.onReturnAmountConfirmResult(this.Confirmed);
            }
        }
        /// <summary>
        /// One status per setting, for onReturnUpdateTerminalSettingsResult.
        /// </summary>
        private sealed class TerminalSettingsResultContext
        {
            public System.Collections.Generic.Dictionary<string, TerminalSettingStatus> Statuses;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnUpdateTerminalSettingsResult(this.Statuses);
            }
        }
        /// <summary>
        /// The WiFi settings read, with a success flag and object values.
        /// </summary>
        private sealed class ReadWiFiContext
        {
            public bool Success;
            public System.Collections.Generic.Dictionary<string, object> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnReadWiFiSettingsResult(this.Success, this.Data);
            }
        }
        /// <summary>
        /// The success flag for disabling amount input.
        /// </summary>
        private sealed class DisableInputAmountContext
        {
            public bool Success;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnDisableInputAmountResult(this.Success);
            }
        }
        /// <summary>
        /// The success flag of a CAPK update.
        /// </summary>
        private sealed class UpdateCapkContext
        {
            public bool Success;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnUpdateCAPKResult(this.Success);
            }
        }
        /// <summary>
        /// The success flag of an ICC power off.
        /// </summary>
        private sealed class PowerOffIccContext
        {
            public bool Success;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnPowerOffIccResult(this.Success);
            }
        }
        /// <summary>
        /// The text id and message that the listener is asked to display.
        /// </summary>
        private sealed class DisplayTextContext
        {
            public DisplayText Text;
            public string Message;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onRequestDisplayText(this.Text, this.Message);
            }
        }
        /// <summary>
        /// Makes the same onError call as ErrorContext, with the same two fields.
        /// </summary>
        private sealed class ErrorNotifyContext
        {
            public Error ErrorCode;
            public string Message;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onError(this.ErrorCode, this.Message);
            }
        }
        /// <summary>
        /// The VAS result with its object-valued map.
        /// </summary>
        private sealed class VasResultContext
        {
            public VASResult Result;
            public System.Collections.Generic.Dictionary<string, object> Data;
            public BBDeviceController Controller;
            internal void Run()
            {
                this.Controller.ControllerListener.onReturnVasResult(this.Result, this.Data);
            }
        }
    }
}
