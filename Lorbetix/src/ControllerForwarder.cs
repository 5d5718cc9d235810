/*
 * Receives device events through IBluetoothEvents and relays each one to the BBDeviceController
 * passed to the constructor. Every handler first calls Log with a StringTable entry. Most handlers
 * then convert device-side types such as CardReadInfo, TrackRecord or CapkRecord into controller
 * types with DataConverter.FromWisepad and call one controller method. Dictionaries, strings,
 * booleans and integers pass through unchanged. Two handlers branch: an acknowledgement reaches a
 * second method only when the controller declines it, and an INVALID_PROTOCOL error triggers a
 * connection retry instead of an error report. The handler taking an ErrorInfo only logs.
 */
using Lorbetix.BBDevice.ClassicDesktop;
using System.Collections.Generic;

internal sealed class ControllerForwarder : IBluetoothEvents
{
    /// <summary>
    /// Target of every forwarded event. It is not readonly, so other code in the assembly can
    /// replace it after construction.
    /// </summary>
    internal BBDeviceController Controller;

    internal ControllerForwarder(BBDeviceController controller)
    {
        // Logs before the field is set. Log never reads Controller, so this order does not matter.
        this.Log(StringTable.fns(-1170975736));
        this.Controller = controller;
    }

    /// <summary>
    /// The body is empty. Each StringTable.fns lookup passed here is still evaluated, but the text
    /// is discarded, so this class produces no log output.
    /// </summary>
    private void Log(string text)
    {
    }

    void IBluetoothEvents.OnBluetoothConnected()
    {
        this.Log(StringTable.fns(-1170971415));
        // A Bluetooth connection starts the controller's worker. A disconnect goes to
        // OnDeviceDisconnected below.
        this.Controller.StartWorker();
    }

    void IBluetoothEvents.OnBluetoothDisconnected()
    {
        this.Log(StringTable.fns(-1170971407));
        this.Controller.OnDeviceDisconnected();
    }

    void IBluetoothEvents.OnUsbConnected()
    {
        this.Log(StringTable.fns(-1170975331));
        // A USB connect asks the controller to check for a card. A USB disconnect starts the
        // controller's USB fallback.
        this.Controller.CheckCardPresence();
    }

    void IBluetoothEvents.OnUsbDisconnected()
    {
        this.Log(StringTable.fns(-1170971156));
        this.Controller.StartUsbFallback();
    }

    void IBluetoothEvents.OnWaitingForCard(wisepad_pcwd_ver1.CheckCardMode mode)
    {
        this.Log(StringTable.fns(-1170971146));
        // The wisepad_pcwd_ver1.CheckCardMode value is mapped to the controller's mode type before
        // it is reported.
        this.Controller.ReportCheckCardMode(DataConverter.FromWisepad(mode));
    }

    /// <summary>
    /// This parameterless overload ends the card check. The string overload with the same name,
    /// further down, sends plain pinpad text instead.
    /// </summary>
    void IBluetoothEvents.__nf35803fcc012470596320b74()
    {
        this.Log(StringTable.fns(-1170975326));
        this.Controller.EndCardCheck();
    }

    void IBluetoothEvents.OnCheckCardResult(CardReadInfo info, Dictionary<string, string> data)
    {
        this.Log(StringTable.fns(-1170974494));
        // Only the CardReadInfo is converted. The dictionary reaches the controller as the same
        // instance.
        this.Controller.ReportCardResultDetails(DataConverter.FromWisepad(info), data);
    }

    void IBluetoothEvents.OnCancelCheckCardResult(bool value)
    {
        this.Log(StringTable.fns(-1170974516));
        // The cancel result's flag goes to ReportOnlineFlag.
        this.Controller.ReportOnlineFlag(value);
    }

    void IBluetoothEvents.OnEncryptResult(bool value, Dictionary<string, string> data)
    {
        this.Log(StringTable.fns(-1170973145));
        this.Controller.ReportBoolDetails(value, data);
    }

    void IBluetoothEvents.__n916181db89e131eb3f7b86ae(ErrorInfo error, string text)
    {
        // Neither the ErrorInfo nor the text reaches the controller, so this event has no effect
        // beyond the empty Log call.
        this.Log(StringTable.fns(-1170975711));
    }

    void IBluetoothEvents.OnDeviceInfo(Dictionary<string, string> data)
    {
        this.Log(StringTable.fns(-1170974462));
        // The device info dictionary goes to HandleTerminalData as is.
        this.Controller.HandleTerminalData(data);
    }

    void IBluetoothEvents.OnTransactionResult(TrackRecord record, Dictionary<string, string> data)
    {
        this.Log(StringTable.fns(-1170972733));
        // The TrackRecord is converted, and its dictionary is passed along unchanged.
        this.Controller.ReportTransactionDetails(DataConverter.FromWisepad(record), data);
    }

    void IBluetoothEvents.OnBatchData(string text)
    {
        this.Log(StringTable.fns(-1170974558));
        this.Controller.ReportDataString(text);
    }

    void IBluetoothEvents.__n10f1cd21146c19a00a396456(string text)
    {
        this.Log(StringTable.fns(-1170975666));
        // This string overload goes to LogDataString, while the bool overload below goes to
        // ReportBoolAsync. The argument type chosen by the caller decides which controller method
        // runs.
        this.Controller.LogDataString(text);
    }

    void IBluetoothEvents.OnReversalData(string text)
    {
        this.Log(StringTable.fns(-1170972764));
        this.Controller.ReportStringAsync(text);
    }

    void IBluetoothEvents.__n10f1cd21146c19a00a396456(bool value)
    {
        this.Log(StringTable.fns(-1170974619));
        this.Controller.ReportBoolAsync(value);
    }

    void IBluetoothEvents.OnPinEntryResult(ChipInfo info, Dictionary<string, string> data)
    {
        this.Log(StringTable.fns(-1170972970));
        this.Controller.ReportPinEntry(DataConverter.FromWisepad(info), data);
    }

    void IBluetoothEvents.OnPrintResult(EmvRecord record)
    {
        this.Log(StringTable.fns(-1170972820));
        // The EmvRecord is converted before ReportPrintResult receives it.
        this.Controller.ReportPrintResult(DataConverter.FromWisepad(record));
    }

    void IBluetoothEvents.OnBatchDataFields(Dictionary<string, string> data)
    {
        this.Log(StringTable.fns(-1170974628));
        this.Controller.ReportDictionary(data);
    }

    void IBluetoothEvents.OnUpdateTerminalSettingResult(TransactionRequest request)
    {
        this.Log(StringTable.fns(-1170972699));
        // The update and read setting results both convert the TransactionRequest. The read result
        // also passes its text.
        this.Controller.ReportSettingStatus(DataConverter.FromWisepad(request));
    }

    void IBluetoothEvents.OnReadTerminalSettingResult(TransactionRequest request, string text)
    {
        this.Log(StringTable.fns(-1170972790));
        this.Controller.ReportSettingWithText(DataConverter.FromWisepad(request), text);
    }

    void IBluetoothEvents.OnEnableInputAmountResult(bool value)
    {
        this.Log(StringTable.fns(-1170973169));
        // The enable result goes to endBtAudioSessionInternal, so behaviour for this event has to
        // be changed there.
        this.Controller.endBtAudioSessionInternal(value);
    }

    void IBluetoothEvents.OnDisableInputAmountResult(bool value)
    {
        this.Log(StringTable.fns(-1170974392));
        this.Controller.disableInputAmountResultInternal(value);
    }

    void IBluetoothEvents.OnPhoneNumberResult(PinRecord record, string text)
    {
        this.Log(StringTable.fns(-1170972982));
        // The PinRecord is converted, and the text passes through.
        this.Controller.sendPhoneEntryResultInternal(DataConverter.FromWisepad(record), text);
    }

    void IBluetoothEvents.OnEmvCardDataResult(bool value, string text)
    {
        this.Log(StringTable.fns(-1170974336));
        this.Controller.updateCardholderNameResultInternal(value, text);
    }

    void IBluetoothEvents.OnInjectSessionKeyResult(bool value, Dictionary<string, string> data)
    {
        this.Log(StringTable.fns(-1170976009));
        // The session-key result forwards its flag and dictionary to
        // sendRKICompletionResultInternal.
        this.Controller.sendRKICompletionResultInternal(value, data);
    }

    void IBluetoothEvents.OnPowerOnIccResult(bool value, string first, string second, int length)
    {
        this.Log(StringTable.fns(-1170972887));
        // All four power-on values, including the integer length, pass through unchanged.
        this.Controller.powerOnIccResultInternal(value, first, second, length);
    }

    void IBluetoothEvents.OnPowerOffIccResult(bool value)
    {
        // Uses the same StringTable entry as the power-on handler above.
        this.Log(StringTable.fns(-1170972887));
        this.Controller.powerOffIccResultInternal(value);
    }

    void IBluetoothEvents.OnApduResult(bool value, Dictionary<string, object> data)
    {
        this.Log(StringTable.fns(-1170974567));
        // This dictionary is Dictionary<string, object>, unlike the string-valued ones elsewhere,
        // and it is passed on as is.
        this.Controller.sendApduResultInternal(value, data);
    }

    void IBluetoothEvents.OnRequestSelectApplication(List<string> items)
    {
        this.Log(StringTable.fns(-1170973802));
        // The application list from OnRequestSelectApplication goes to
        // setSRedCardConfigurationInternal as the same List instance.
        this.Controller.setSRedCardConfigurationInternal(items);
    }

    void IBluetoothEvents.OnRequestSetAmount()
    {
        this.Log(StringTable.fns(-1170973716));
        // Parameterless requests, such as amount, terminal time, clear display and final confirm,
        // each map to one controller method with no data.
        this.Controller.requestAmountInternal();
    }

    void IBluetoothEvents.OnRequestDisplayText(CardSummary summary)
    {
        this.Log(StringTable.fns(-1170973855));
        // The CardSummary is converted before setDisplayTextInternal receives it.
        this.Controller.setDisplayTextInternal(DataConverter.FromWisepad(summary));
    }

    void IBluetoothEvents.OnRequestOnlineProcess(string text)
    {
        this.Log(StringTable.fns(-1170975470));
        // The online-process text goes to sendClearDisplayMessageInternal.
        this.Controller.sendClearDisplayMessageInternal(text);
    }

    void IBluetoothEvents.OnRequestTerminalTime()
    {
        this.Log(StringTable.fns(-1170974700));
        this.Controller.requestTerminalTimeInternal();
    }

    void IBluetoothEvents.OnBatteryLow(PayloadInfo payload)
    {
        this.Log(StringTable.fns(-1170975437));
        // The battery-low PayloadInfo is converted and sent as battery status.
        this.Controller.sendBatteryStatusInternal(DataConverter.FromWisepad(payload));
    }

    void IBluetoothEvents.OnRequestClearDisplay()
    {
        this.Log(StringTable.fns(-1170974062));
        this.Controller.requestClearDisplayInternal();
    }

    void IBluetoothEvents.__nc3b0a0c1bd7f7ea0d36eda51(string text)
    {
        this.Log(StringTable.fns(-1170975394));
        // Each of these two single-string events forwards its text to its own controller method.
        this.Controller.sendDisplayPinpadTextResultInternal(text);
    }

    void IBluetoothEvents.__n7469bef50cf1c0fd62e5a8a5(string text)
    {
        this.Log(StringTable.fns(-1170975364));
        this.Controller.sendEmvAppSelectionResultInternal(text);
    }

    void IBluetoothEvents.OnRequestFinalConfirm()
    {
        this.Log(StringTable.fns(-1170973940));
        this.Controller.requestFinalConfirmInternal();
    }

    void IBluetoothEvents.__nf35803fcc012470596320b74(string text)
    {
        this.Log(StringTable.fns(-1170974670));
        this.Controller.sendDisplayPinpadTextResultPlainInternal(text);
    }

    void IBluetoothEvents.OnRequestPrintData(int count, bool value)
    {
        this.Log(StringTable.fns(-1170973813));
        // The print-data count and flag pass through unchanged.
        this.Controller.sendPrintDataRequestInternal(count, value);
    }

    void IBluetoothEvents.OnPrintDataEnd()
    {
        this.Log(StringTable.fns(-1170975282));
        this.Controller.reportPrintEndInternal();
    }

    void IBluetoothEvents.OnReaderAcknowledgement(ReaderState state)
    {
        this.Log(StringTable.fns(-1170973444));
        // ReportSettingAcknowledged is asked first. Only when it returns false is the state
        // converted and passed to setContactlessStatusToneInternal. For example, a true return
        // consumes the acknowledgement, and no tone status is set.
        if (!this.Controller.ReportSettingAcknowledged(state))
        {
            this.Controller.setContactlessStatusToneInternal(DataConverter.FromWisepad(state));
        }
    }

    void IBluetoothEvents.OnError(DeviceError error, string text)
    {
        // The message joins two StringTable entries with the error value and text. It is built
        // even though Log discards it.
        this.Log(StringTable.fns(-1170975252) + error + StringTable.fns(-1170992749) + text);
        // An INVALID_PROTOCOL error is not reported. The controller retries connection setup and
        // the handler returns early. Any other DeviceError is converted and sent with its text to
        // reportErrorCommInternal.
        if (error == DeviceError.INVALID_PROTOCOL)
        {
            this.Controller.TryInitializeConnection();
            return;
        }
        this.Controller.reportErrorCommInternal(DataConverter.FromWisepad(error), text);
    }

    void IBluetoothEvents.OnEmvCardNumber(bool value, string text)
    {
        this.Log(StringTable.fns(-1170974302));
        // The card-number result forwards its flag and text to updateCardholderNamesInternal.
        this.Controller.updateCardholderNamesInternal(value, text);
    }

    void IBluetoothEvents.OnCapkList(List<CapkRecord> records)
    {
        this.Log(StringTable.fns(-1170976154));
        // Builds a new CAPK list in the same order as records. An empty input yields an empty
        // list. A null records throws at records.Count before anything reaches the controller.
        List<CAPK> list = new List<CAPK>();
        for (int i = 0; i < records.Count; i++)
        {
            list.Add(DataConverter.FromWisepad(records[i]));
        }
        this.Controller.updateCAPKListInternal(list);
    }

    void IBluetoothEvents.OnCapkDetail(CapkRecord record)
    {
        this.Log(StringTable.fns(-1170976163));
        // A single CapkRecord is converted the same way as each element of the list above.
        this.Controller.sendCapkDetailInternal(DataConverter.FromWisepad(record));
    }

    void IBluetoothEvents.OnCapkLocation(string text)
    {
        this.Log(StringTable.fns(-1170976127));
        this.Controller.setCapkLocationInternal(text);
    }

    void IBluetoothEvents.OnUpdateCapkResult(bool value)
    {
        this.Log(StringTable.fns(-1170976084));
        this.Controller.sendUpdateCapkResultInternal(value);
    }

    void IBluetoothEvents.OnEmvReportList(Dictionary<string, string> data)
    {
        this.Log(StringTable.fns(-1170976023));
        // The EMV report list dictionary goes to setMerchantConfigurationInternal.
        this.Controller.setMerchantConfigurationInternal(data);
    }

    void IBluetoothEvents.OnEmvReport(string text)
    {
        this.Log(StringTable.fns(-1170976049));
        this.Controller.sendEmvReportInternal(text);
    }

    void IBluetoothEvents.OnSessionInitialized()
    {
        this.Log(StringTable.fns(-1170975770));
        this.Controller.reportSessionInitializedInternal();
    }

    void IBluetoothEvents.OnSessionError(AuthRecord record, string text)
    {
        this.Log(StringTable.fns(-1170976763));
        // The AuthRecord is converted, and the text passes through.
        this.Controller.reportSessionErrorInternal(DataConverter.FromWisepad(record), text);
    }
}
