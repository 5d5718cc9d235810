using Lorbetix.ValsaVel.ClassicDesktop;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Lorbetix.BBDevice.ClassicDesktop
{
    public partial class BBDeviceController
    {
        #region reader kit events without a listener call

        /// <summary>
        /// The reader kit's events below have no listener method, so they are only logged. Notices
        /// keep the device state, because the command they belong to is still running; results and
        /// requests clear it, as the other handlers do.
        /// </summary>
        internal void onWaitingForAmountConfirmation()
        {
            // A notice: the state stays set because the command it belongs to is still running.
            // The log name is built exactly as in onConfirmAmountResult, so the notice and its
            // result share one entry name.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170988668) + FieldKeys.bmn + StringTable.Get(-1170981385), string.Empty, LogCategory.CALLBACK);
        }

        internal void onWaitingForPinEntry()
        {
            // Notice only; the device state is kept.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170995191), string.Empty, LogCategory.CALLBACK);
        }

        internal void onRequestSignature()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170991527), string.Empty, LogCategory.CALLBACK);

            // A request ends the running command, so the state is cleared as after a result.
            deviceState.Reset();
        }

        internal void onSendLogStart()
        {
            // Start, continue and end of the log transfer share one log name. Only the end clears
            // the state, because the transfer runs across all three.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992193), string.Empty, LogCategory.CALLBACK);
        }

        internal void onContinueSendLogAsync()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992193), string.Empty, LogCategory.CALLBACK);
        }

        internal void onSendLogEnd()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992193), string.Empty, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void onResetDevice()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170993750), string.Empty, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void onSelectEMVAppResult(int appSelected, bool confirmed)
        {
            // The selected index and the confirmation flag go in the detail part, not in the name.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170993556), StringTable.Get(-1170987843) + appSelected + StringTable.Get(-1170987579) + confirmed.ToString(), LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void onSetPinPadResult(bool isSuccess)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992129), StringTable.Get(-1170987579) + isSuccess.ToString(), LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void onSetKeyResult(bool isSuccess)
        {
            // Logged under the same name and detail as the pin-pad result, so the log cannot tell
            // the two apart.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992129), StringTable.Get(-1170987579) + isSuccess.ToString(), LogCategory.CALLBACK);

            deviceState.Reset();
        }

        /// <summary>
        /// The session-key result does have a listener method: it goes there as the remote key
        /// injection's result (the same log entry), with no data.
        /// </summary>
        internal void onSendSessionKeysResult(bool isSuccess, string encryptionType)
        {
            // The encryption type is only logged; the completion call has no place for it.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170994614), StringTable.Get(-1170987579) + isSuccess.ToString() + StringTable.Get(-1170992749) + encryptionType, LogCategory.CALLBACK);

            // This result carries no data, so the completion call gets an empty dictionary. The
            // state is not reset in this method.
            sendRKICompletionResultInternal(isSuccess, new Dictionary<string, string>());
        }

        internal void onReturnEnableResult(bool isSuccess, string message)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170991371), StringTable.Get(-1170987579) + isSuccess.ToString() + StringTable.Get(-1170992749) + message, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void onConfirmationCodeVerified(bool isSuccess, string message)
        {
            // These results share the log-transfer name; only the detail part (flag, then text)
            // tells them apart.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992193), StringTable.Get(-1170987579) + isSuccess.ToString() + StringTable.Get(-1170992749) + message, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void onReturnEncryptPinResult(bool isSuccess, string encryptedResult)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992193), StringTable.Get(-1170987579) + isSuccess.ToString() + StringTable.Get(-1170992749) + encryptedResult, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void onReturnSetResult(bool isSuccess, string message)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992193), StringTable.Get(-1170987579) + isSuccess.ToString() + StringTable.Get(-1170992749) + message, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void onReturnGetResult(bool isSuccess, string message)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992193), StringTable.Get(-1170987579) + isSuccess.ToString() + StringTable.Get(-1170992749) + message, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void onReturnApduResult(bool isSuccess, string apdu, string apduResponse)
        {
            // Both the command and the reader's response are logged as received.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170994300), StringTable.Get(-1170987579) + isSuccess.ToString() + StringTable.Get(-1170992749) + apdu + StringTable.Get(-1170992749) + apduResponse, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void onReadBatchData(bool isSuccess, Dictionary<string, string> tlv)
        {
            // The data is logged as DictionaryHelper2 formats it; the dictionary is passed on
            // unchanged.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170993019), StringTable.Get(-1170987579) + isSuccess.ToString() + StringTable.Get(-1170992430) + DictionaryHelper2.Format<string, string>(tlv), LogCategory.CALLBACK);

            deviceState.Reset();
        }

        #endregion

        #region reader kit events with a listener call

        /// <summary>
        /// Both amount-confirmation results reach the listener through the delayed context; the
        /// amount itself has no place in the listener call and is dropped.
        /// </summary>
        internal void onConfirmAmountResult(bool isConfirmed)
        {
            // The result is captured in its own context so the value travels with the thread that
            // makes the listener call.
            AmountConfirmDelayContext context = new AmountConfirmDelayContext();
            context.Controller = this;
            context.Confirmed = isConfirmed;
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170988668) + FieldKeys.bmn + StringTable.Get(-1170981385), StringTable.Get(-1170987579) + context.Confirmed.ToString(), LogCategory.CALLBACK);

            // The reset comes before the thread starts, so the listener call never runs against
            // the old state.
            deviceState.Reset();
            // A new thread per result: the reader kit's callback returns without waiting for the
            // listener, and listener calls can overlap if results come fast.
            new Thread(new ThreadStart(context.Run)).Start();
        }

        internal void onAmountConfirmResult(bool isConfirmed, string amount)
        {
            // The amount is dropped; both results reach the listener by the same path.
            onConfirmAmountResult(isConfirmed);
        }

        /// <summary>
        /// A reader session that starts is the USB reader reached through the TLV protocol and is
        /// handled as its connect; one that fails falls back like an unplugged reader.
        /// </summary>
        internal void onConnectedResult(bool success)
        {
            // No reset happens in this method; success goes on to the card check, failure to the
            // USB fallback.
            if (success)
            {
                CheckCardPresence();
            }
            else
            {
                StartUsbFallback();
            }
        }

        #endregion

        #region emvswipe events without a listener call

        /// <summary>
        /// Like the reader kit's events above, these emvswipe events are only logged, under the
        /// name the relay gives them. Reports clear the device state as the other Report handlers
        /// do; notices keep it. Values whose engine type has no public counterpart are logged as
        /// they come.
        /// </summary>
        internal void OnDataSendFailed()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170973716), string.Empty, LogCategory.CALLBACK);
        }

        internal void OnAudioResend()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170973855), string.Empty, LogCategory.CALLBACK);
        }

        /// <summary>
        /// Even a successful stop is only a notice here and leaves the state set.
        /// </summary>
        internal void OnStopSucceeded()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170974700), string.Empty, LogCategory.CALLBACK);
        }

        internal void OnVoicePrintCanceled()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170974062), string.Empty, LogCategory.CALLBACK);
        }

        internal void OnDeviceEvent()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170975187), string.Empty, LogCategory.CALLBACK);
        }

        internal void OnIdle()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170975770), string.Empty, LogCategory.CALLBACK);
        }

        internal void OnProfileStored()
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170974771), string.Empty, LogCategory.CALLBACK);
        }

        internal void ReportSuperCapkResult(bool status, string message)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170974848), StringTable.Get(-1170987579) + status.ToString() + StringTable.Get(-1170992749) + message, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void ReportFormatFlag(bool status, string formatID)
        {
            // The name is built like the amount-confirmation name but with FieldKeys.Separator in
            // the middle, so it is a separate log entry name.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170988668) + FieldKeys.Separator + StringTable.Get(-1170981385), StringTable.Get(-1170987579) + status.ToString() + StringTable.Get(-1170992749) + formatID, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void ReportUploadResult(bool status)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170975065), StringTable.Get(-1170987579) + status.ToString(), LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void ReportPlayResult(bool status)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170975019), StringTable.Get(-1170987579) + status.ToString(), LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void ReportErrorWithId(object error, string id)
        {
            // error can be any engine object. Concatenation uses its ToString, and a null shows as
            // nothing.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170975437), StringTable.Get(-1170992855) + error + StringTable.Get(-1170992749) + id, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void ReportStoreResult(object result, string id)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170976763), StringTable.Get(-1170992855) + result + StringTable.Get(-1170992749) + id, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void ReportSlotResult(object result, int value)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170975090), StringTable.Get(-1170992855) + result + StringTable.Get(-1170987843) + value, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        /// <summary>
        /// The reader's acknowledgement (0 accepted, 1 rejected) is the result of a terminal-setting
        /// write under way; any other is logged.
        /// </summary>
        internal void ReportUnlockStatus(object status)
        {
            // Logged before the cast, so the value appears even if the cast below throws.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170973444), StringTable.Get(-1170992855) + status, LogCategory.CALLBACK);

            // The cast unboxes to int, so status must box an int or an int-based enum; null or any
            // other type throws. When the value was taken as the setting write's result, the state
            // is left to that path; otherwise it is cleared here.
            if (!ReportSettingAcknowledged((ReaderState)(int)status))
            {
                deviceState.Reset();
            }
        }

        internal void ReportEventData(object value)
        {
            // These three reports share one log name; only the value tells them apart.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992901), StringTable.Get(-1170992855) + value, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void ReportConfigRecord(object value)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992901), StringTable.Get(-1170992855) + value, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void ReportKeyInfo(object value)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992901), StringTable.Get(-1170992855) + value, LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void ReportKsnResult(object type, Dictionary<string, object> data)
        {
            // type is logged by its ToString; data is formatted as in onReadBatchData.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170976309), StringTable.Get(-1170992855) + type + StringTable.Get(-1170992430) + DictionaryHelper2.Format<string, object>(data), LogCategory.CALLBACK);

            deviceState.Reset();
        }

        internal void ReportObjectDictionary(Dictionary<string, object> data)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.MethodSeparator + StringTable.Get(-1170992654), StringTable.Get(-1170983980) + DictionaryHelper2.Format<string, object>(data), LogCategory.CALLBACK);

            deviceState.Reset();
        }

        #endregion
    }
}
