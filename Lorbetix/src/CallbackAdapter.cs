/*
 * Receives device callbacks through IDeviceCallbacks and relays them to the single
 * BBDeviceController held in Controller. Most handlers are one-line forwards. Device-side values
 * are turned into the controller's types either by DataConverter.AsShared or by an explicit enum
 * switch. Differently shaped overloads of one callback often land on different controller methods.
 * A few handlers reshape data first: they fill in defaults, parse numbers, or rewrite ErrorCode
 * values inside dictionaries. Every forwarding handler dereferences Controller directly, so the
 * constructor must have stored a controller before the first callback arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorbetix.BBDevice.ClassicDesktop;
using Lorbetix.ValsaVel.ClassicDesktop;
using PinEntryOrigin = Lorbetix.ValsaVel.ClassicDesktop.PinEntrySource;
using CapkEntry = CapkRecord;

/// <summary>
/// Implements the device callback interface as a thin relay that keeps no state of its own beyond
/// the controller reference.
/// </summary>
internal sealed class CallbackAdapter : IDeviceCallbacks {
	
	/// <summary>
	/// Receives every forwarded callback. It is assigned in the constructor but stays writable from
	/// elsewhere in the assembly, and each handler reads it at call time, so a replaced controller
	/// receives all later callbacks.
	/// </summary>
	internal BBDeviceController Controller;
	
	/// <summary>
	/// Binds the adapter to the controller that will receive the callbacks.
	/// </summary>
	internal CallbackAdapter (BBDeviceController controller) {
		Trace("Entry");
		Controller = controller;
	}
	
	/// <summary>
	/// Accepts a diagnostic message and returns without using it, so building the argument, as
	/// onRequestData and the display-code onReturnCheckCardResult do by concatenation, is the only
	/// work each call performs.
	/// </summary>
	private void Trace (string message) {
	}
	
	public void onPrintDataCancelled () {
		Trace("Entry");
		// Stop flags are updated before the cancellation is reported, so whatever
		// reportPrintCancelledInternal sets off runs with the flags already in their new state.
		Controller.SetStopFlags(false, true);
		Controller.reportPrintCancelledInternal();
	}
	
	public void onBluetoothDisconnected () {
		Trace("Entry");
		Controller.NotifyBluetoothLost();
	}
	
	public void onUsbDisconnected () {
		Trace("Entry");
		// Reports the lost link first, then enters the same fallback that onUsbFallback starts, so
		// both callbacks end in StartUsbFallback.
		Controller.NotifyUsbLost();
		// The controller's USB-down path, as the plain channel's link reaches it.
		Controller.StartUsbFallback();
	}
	
	public void onPrintDataError (List<string> printData) {
		Trace("Entry");
	}
	
	public void onReceiveMsgCheckCard () {
		Trace("Entry");
		// A plain check-card message starts the controller's worker, whereas the overload taking a
		// CheckCardMode only reports the mode.
		Controller.StartWorker();
	}
	
	public void onReceiveMsgRequestCardPassThrough () {
		Trace("Entry");
		Controller.ResumeQueuedTask();
	}
	
	public void onReceiveMsgTimeout () {
		Trace("Entry");
	}
	
	public void onReceiveMsgProcessingError () {
		Trace("Entry");
	}
	
	public void onReturnTransactionLog (List<string> logList) {
		Trace("Entry");
	}
	
	public void onComplete () {
		Trace("Entry");
		// The device's completion callback is reported to the controller as session
		// initialisation.
		Controller.reportSessionInitializedInternal();
	}
	
	public void onReceiveMsgIdle () {
		Trace("Entry");
	}
	
	public void onReceiveMsgBusy () {
		Trace("Entry");
	}
	
	public void onReceiveMsgSleep () {
		Trace("Entry");
		// Only this parameterless sleep message reaches the controller as a power-down report.
		Controller.reportPowerDownInternal();
	}
	
	public void onReceiveMsgCheckCardPresence () {
		Trace("Entry");
		// DirectMode is static, so setting it here affects every controller instance. It is set
		// before CheckCardPresence so the presence check already sees it, and nothing in this
		// class clears it again.
		BBDeviceController.DirectMode = true;
		Controller.CheckCardPresence();
	}
	
	public void onUsbFallback () {
		Trace("Entry");
		Controller.StartUsbFallback();
	}
	
	public void onReceiveMsgCheckCard (almelor.CheckCardMode mode) {
		Trace("Entry");
		// Converts the device-side mode to the shared type before reporting it.
		Controller.ReportCheckCardMode(DataConverter.AsShared(mode));
	}
	
	public void onReceiveMsgToConfirmAmount () {
		Trace("Entry");
		Controller.onWaitingForAmountConfirmation();
	}
	
	public void onReceiveMsgWake () {
		Trace("Entry");
	}
	
	public void onReceiveMsgReady () {
		Trace("Entry");
	}
	
	public void onReceiveMsgRetry () {
		Trace("Entry");
	}
	
	public void onReceiveMsgEnterPin () {
		Trace("Entry");
		Controller.onWaitingForPinEntry();
	}
	
	public void onReceiveMsgCount (int count) {
		Trace("Entry");
	}
	
	/// <summary>
	/// Translates the device's display code into the controller's DisplayText and forwards it with
	/// the FSN string unchanged. Most codes map to the DisplayText member of the same name; for
	/// example, DECLINED becomes setDisplayTextInternal(DisplayText.DECLINED, _FSN).
	/// </summary>
	public void onReturnCheckCardResult (DisplayMessageCode _result, string _FSN) {
		Trace("_result: " + _result + ", _FSN: " + _FSN);
		switch(_result) {
		case DisplayMessageCode.APPROVED:
			Controller.setDisplayTextInternal(DisplayText.APPROVED, _FSN);
			break;
		case DisplayMessageCode.CALL_YOUR_BANK:
			Controller.setDisplayTextInternal(DisplayText.CALL_YOUR_BANK, _FSN);
			break;
		case DisplayMessageCode.CARD_ERROR:
			Controller.setDisplayTextInternal(DisplayText.CARD_ERROR, _FSN);
			break;
		case DisplayMessageCode.DECLINED:
			Controller.setDisplayTextInternal(DisplayText.DECLINED, _FSN);
			break;
		case DisplayMessageCode.ENTER_AMOUNT:
			Controller.setDisplayTextInternal(DisplayText.ENTER_AMOUNT, _FSN);
			break;
		case DisplayMessageCode.ENTER_PIN:
			Controller.setDisplayTextInternal(DisplayText.ENTER_PIN, _FSN);
			break;
		case DisplayMessageCode.INCORRECT_PIN:
			Controller.setDisplayTextInternal(DisplayText.INCORRECT_PIN, _FSN);
			break;
		case DisplayMessageCode.INSERT_CARD:
			Controller.setDisplayTextInternal(DisplayText.INSERT_CARD, _FSN);
			break;
		case DisplayMessageCode.LAST_PIN_TRY:
			Controller.setDisplayTextInternal(DisplayText.LAST_PIN_TRY, _FSN);
			break;
		case DisplayMessageCode.NOT_ACCEPTED:
			Controller.setDisplayTextInternal(DisplayText.NOT_ACCEPTED, _FSN);
			break;
		case DisplayMessageCode.PIN_OK:
			Controller.setDisplayTextInternal(DisplayText.PIN_OK, _FSN);
			break;
		case DisplayMessageCode.PLEASE_WAIT:
			Controller.setDisplayTextInternal(DisplayText.PLEASE_WAIT, _FSN);
			break;
		case DisplayMessageCode.PROCESSING:
			Controller.setDisplayTextInternal(DisplayText.PROCESSING, _FSN);
			break;
		case DisplayMessageCode.REFER_TO_YOUR_PAYMENT_DEVICE:
			Controller.setDisplayTextInternal(DisplayText.REFER_TO_YOUR_PAYMENT_DEVICE, _FSN);
			break;
		case DisplayMessageCode.REMOVE_CARD:
			Controller.setDisplayTextInternal(DisplayText.REMOVE_CARD, _FSN);
			break;
		case DisplayMessageCode.TRANSACTION_TERMINATED:
			Controller.setDisplayTextInternal(DisplayText.TRANSACTION_TERMINATED, _FSN);
			break;
		case DisplayMessageCode.TRY_AGAIN:
			Controller.setDisplayTextInternal(DisplayText.TRY_AGAIN, _FSN);
			break;
		case DisplayMessageCode.USE_MAG_STRIPE:
			Controller.setDisplayTextInternal(DisplayText.USE_MAG_STRIPE, _FSN);
			break;
		// Insert-or-tap is shown as the generic PRESENT_CARD text, one of two codes whose
		// DisplayText name differs from the incoming one.
		case DisplayMessageCode.INSERT_OR_TAP_CARD:
			Controller.setDisplayTextInternal(DisplayText.PRESENT_CARD, _FSN);
			break;
		case DisplayMessageCode.SELECT_ACCOUNT:
			Controller.setDisplayTextInternal(DisplayText.SELECT_ACCOUNT, _FSN);
			break;
		case DisplayMessageCode.APPROVED_PLEASE_SIGN:
			Controller.setDisplayTextInternal(DisplayText.APPROVED_PLEASE_SIGN, _FSN);
			break;
		// Tap-again likewise maps to a differently named member, PRESENT_CARD_AGAIN.
		case DisplayMessageCode.TAP_CARD_AGAIN:
			Controller.setDisplayTextInternal(DisplayText.PRESENT_CARD_AGAIN, _FSN);
			break;
		case DisplayMessageCode.AUTHORISING:
			Controller.setDisplayTextInternal(DisplayText.AUTHORISING, _FSN);
			break;
		case DisplayMessageCode.INSERT_SWIPE_OR_TRY_ANOTHER_CARD:
			Controller.setDisplayTextInternal(DisplayText.INSERT_SWIPE_OR_TRY_ANOTHER_CARD, _FSN);
			break;
		case DisplayMessageCode.INSERT_OR_SWIPE_CARD:
			Controller.setDisplayTextInternal(DisplayText.INSERT_OR_SWIPE_CARD, _FSN);
			break;
		case DisplayMessageCode.MULTIPLE_CARDS_DETECTED:
			Controller.setDisplayTextInternal(DisplayText.MULTIPLE_CARDS_DETECTED, _FSN);
			break;
		case DisplayMessageCode.TIMEOUT:
			Controller.setDisplayTextInternal(DisplayText.TIMEOUT, _FSN);
			break;
		case DisplayMessageCode.APPLICATION_EXPIRED:
			Controller.setDisplayTextInternal(DisplayText.APPLICATION_EXPIRED, _FSN);
			break;
		case DisplayMessageCode.FINAL_CONFIRM:
			Controller.setDisplayTextInternal(DisplayText.FINAL_CONFIRM, _FSN);
			break;
		case DisplayMessageCode.SHOW_THANK_YOU:
			Controller.setDisplayTextInternal(DisplayText.SHOW_THANK_YOU, _FSN);
			break;
		case DisplayMessageCode.PIN_TRY_LIMIT_EXCEEDED:
			Controller.setDisplayTextInternal(DisplayText.PIN_TRY_LIMIT_EXCEEDED, _FSN);
			break;
		case DisplayMessageCode.NOT_ICC_CARD:
			Controller.setDisplayTextInternal(DisplayText.NOT_ICC_CARD, _FSN);
			break;
		case DisplayMessageCode.CARD_INSERTED:
			Controller.setDisplayTextInternal(DisplayText.CARD_INSERTED, _FSN);
			break;
		case DisplayMessageCode.CARD_REMOVED:
			Controller.setDisplayTextInternal(DisplayText.CARD_REMOVED, _FSN);
			break;
		case DisplayMessageCode.NO_EMV_APPS:
			Controller.setDisplayTextInternal(DisplayText.NO_EMV_APPS, _FSN);
			break;
		case DisplayMessageCode.CTL_NO_EMV_APPS:
			Controller.setDisplayTextInternal(DisplayText.CTL_NO_EMV_APPS, _FSN);
			break;
		case DisplayMessageCode.CTL_APP_NOT_SUPPORTED:
			Controller.setDisplayTextInternal(DisplayText.CTL_APP_NOT_SUPPORTED, _FSN);
			break;
		case DisplayMessageCode.CTL_TRANSACTION_LIMIT_EXCEEDED:
			Controller.setDisplayTextInternal(DisplayText.CTL_TRANSACTION_LIMIT_EXCEEDED, _FSN);
			break;
		case DisplayMessageCode.INVALID_INPUT:
			Controller.setDisplayTextInternal(DisplayText.INVALID_INPUT, _FSN);
			break;
		case DisplayMessageCode.TOO_MANY_TAPS:
			Controller.setDisplayTextInternal(DisplayText.TOO_MANY_TAPS, _FSN);
			break;
		// These codes break without calling the controller, so the current display text stays as
		// it was. The switch has no default, so a code listed nowhere is likewise dropped.
		case DisplayMessageCode.AMOUNT:
		case DisplayMessageCode.AMOUNT_OK_OR_NOT:
		case DisplayMessageCode.CANCEL_OR_ENTER:	
		case DisplayMessageCode.PROCESSING_ERROR:
		case DisplayMessageCode.USE_CHIP_READER:
		case DisplayMessageCode.WELCOME:
        case DisplayMessageCode.PRESENT_ONLY_ONE_CARD:
		case DisplayMessageCode.TRY_ANOTHER_INTERFACE:
		case DisplayMessageCode.ONLINE_REQUIRED:
		case DisplayMessageCode.CAPK_LOADING_FAILED:
			break;
		}
	}
	
	public void onReceiveMsgRequestSignature () {
		Trace("Entry");
		Controller.onRequestSignature();
	}
	
	public void onReturnDeviceInfo (Dictionary<string, string> _object) {
		Trace("Entry");
		Controller.HandleTerminalData(_object);
	}
	
	public void onRequestData (string _message) {
		// The message is concatenated straight onto Entry for the trace. It is then logged through
		// LogDataString, the same sink used for firmware versions, key data and device ids.
		Trace("Entry" + _message);
		Controller.LogDataString(_message);
	}
	
	public void onRequestPinEntry (PinEntryOrigin origin) {
		Trace("Entry");
		// Only PHONE and KEYPAD are translated; any other origin leaves the controller's pin-entry
		// source untouched because neither branch runs.
		if (origin == PinEntryOrigin.PHONE) {
			Controller.setPinEntrySourceInternal(PinEntrySource.PHONE);
		} else if (origin == PinEntryOrigin.KEYPAD) {
			Controller.setPinEntrySourceInternal(PinEntrySource.KEYPAD);
		}
	}
	
	public void onSelectEmvApp (int appSelected, bool confirmed) {
		Trace("Entry");
		Controller.onSelectEMVAppResult(appSelected, confirmed);
	}
	
	public void onReceiveMsgSelectApplication (List<string> applications, bool flag) {
		Trace("Entry");
		// Only the application list is passed on; the bool argument plays no part in the call.
		Controller.setSRedCardConfigurationInternal(applications);
	}
	
	public void onReceiveMsgRequestAmount () {
		Trace("Entry");
		Controller.requestAmountInternal();
	}
	
	public void onReceiveMsgRequestOnlineProcess () {
		Trace("Entry");
		// A request for online processing clears the controller's display by sending an empty
		// message.
		Controller.sendClearDisplayMessageInternal(string.Empty);
	}
	
	public void onRequestSelectAmountType (AmountInputType amountInput) {
		Trace("Entry");
		Controller.setAmountInternal(amountInput);
	}
	
	public void onReceiveMsgRequestFinalConfirm () {
		Trace("Entry");
		Controller.requestFinalConfirmInternal();
	}
	
	public void onRequestUpdateFirmware (string firmwareVersion) {
		Trace("Entry");
		Controller.LogDataString(firmwareVersion);
	}
	
	public void onBatchData (Dictionary<string, string> tlv) {
		Trace("Entry");
		Controller.ReportDictionary(tlv);
	}
	
	public void onSilenceMode (bool result) {
		Trace("Entry");
		Controller.ReportBoolAsync(result);
	}
	
	public void onLogServerURLResult (bool _success, Dictionary<string, string> data) {
		Trace("Entry");
		// With no data the controller still gets a result carrying the success flag and an empty
		// dictionary, so the outcome is reported even when the device sent nothing back.
		if (data == null) {
			Controller.sendApduResultInternal(_success, new Dictionary<string, object>());
			return;
		}
		// The first key's value is kept as text; a null value is normalised to an empty string so
		// the Length reads below cannot fail.
		string logId = DictionaryHelper2.GetValue(data, StringTable.Get(-1170987424));
		logId = logId == null ? string.Empty : logId;
		int packetSize = logId.Length;
		bool hasPacketSize = false;
		// The second key is parsed as an int. Text that is not a number or lies outside the Int32
		// range makes Convert.ToInt32 throw, which is caught below; for example "512" parses to
		// 512, while "12ab" throws.
		try
		{
			packetSize = Convert.ToInt32(DictionaryHelper2.GetValue(data, StringTable.Get(-1170987395)));
			hasPacketSize = true;
		}
		catch (Exception)
		{
			// On a failed parse the count falls back to the first value's length, and
			// hasPacketSize stays false.
			packetSize = logId.Length;
		}
		// A fresh object-valued dictionary is built rather than passing data through, so the
		// parsed number travels as an int instead of as its text.
		Dictionary<string, object> returnedData = new Dictionary<string, object>();
		DictionaryHelper2.SetValue(returnedData, StringTable.Get(-1170987424), logId);
		// The numeric entry is added only when parsing succeeded: with "512" the result holds both
		// keys, with non-numeric text only the first.
		if (hasPacketSize) {
			DictionaryHelper2.SetValue(returnedData, StringTable.Get(-1170987395), packetSize);
		}
		Controller.sendApduResultInternal(_success, returnedData);
	}
	
	public void onReturnDataString (string data) {
		Trace("Entry");
		Controller.ReportDataString(data);
	}
	
	public void onCancelCheckCardResult (bool _isNoResponseFromDevice) {
		Trace("Entry");
		Controller.ReportOnlineFlag(_isNoResponseFromDevice);
	}
	
	public void onReturnCheckCardResult (DataRecord result, Dictionary<string, string> data) {
		Trace("Entry");
		// Of the three onReturnCheckCardResult overloads, the one with a details dictionary goes
		// to ReportCardResultDetails, the one with an FSN to sendCheckCardResultInternal, and the
		// display-code one to setDisplayTextInternal.
		Controller.ReportCardResultDetails(DataConverter.AsShared(result), data);
	}
	
	public void onReceiveMsgConfirmationCodeVerified (Dictionary<string, string> _confirmCodeObject) {
		Trace("Entry");
		// When the expected key is absent, a default entry is added to the caller's own
		// dictionary, so the object the device passed in is changed before HandleTerminalData sees
		// it; an existing value is left as it is.
		if (!_confirmCodeObject.ContainsKey(StringTable.Get(-1170974417)))
		{
			_confirmCodeObject.Add(StringTable.Get(-1170974417), StringTable.Get(-1170974401));
		}
		Controller.HandleTerminalData(_confirmCodeObject);
	}
	
	public void onReturnSetPinPadResult (bool success) {
		Trace("Entry");
		Controller.onSetPinPadResult(success);
	}
	
	public void onReturnSetMasterKeyResult (bool success, string message) {
		Trace("Entry");
		Controller.updateCardholderNameResultInternal(success, message);
	}
	
	public void onReceiveMsgAmountConfirmResult (bool _isApproved, string _amount) {
		Trace("Entry");
		Controller.onAmountConfirmResult(_isApproved, _amount);
	}
	
	public void onReturnInjectSessionKeyResult (bool _isSuccess, string _encryptionType) {
		Trace("Entry");
		Controller.onSendSessionKeysResult(_isSuccess, _encryptionType);
	}
	
	public void onReceiveMsgProcessCardResult (string[] _tags) {
		Trace("Entry");
	}
	
	public void onReceiveMsgTags (string[] tags) {
		Trace("Entry");
	}
	
	public void onReturnConfirmAmountResult (bool _isApprove) {
		Trace("Entry");
		Controller.onConfirmAmountResult(_isApprove);
	}
	
	public void onReceiveMsgProcessCardResult (bool _isOnlineRequired, Dictionary<string, string> _dataJSON) {
		Trace("Entry");
		Controller.ReportBoolDetails(_isOnlineRequired, _dataJSON);
	}
	
	public void onConfirmationCodeVerified (bool success, Dictionary<string, string> _message) {
		Trace("Entry");
		Controller.ReportFlagDetails(success, _message);
	}
	
	public void onReceiveMsgProcessICCData (bool success, string tlv, string maskedTags, int encTags) {
		// Forwards all four ICC-processing values in their original order; this handler and the
		// next do not call Trace.
		Controller.HandleRetry(success, tlv, maskedTags, encTags);
	}
	
	public void onReturnPinResult (bool success) {
		Controller.HandlePinResult(success);
	}
	
	public void onRequestData (Dictionary<string, string> _requestData) {
		Trace("Entry");
	}
	
	public void onReturnCheckCardResult (DataRecord result, string fsn) {
		Trace("Entry");
		Controller.sendCheckCardResultInternal(DataConverter.AsShared(result), fsn);
	}
	
	public void onReceiveMsgTimeout (string _message) {
		Trace("Entry");
	}
	
	public void onReturnUpdateTerminalSettingResult (StatusInfo status, string tag) {
		Trace("Entry");
		Controller.ReportSettingWithText(DataConverter.AsShared(status), tag);
	}
	
	public void onReturnPinEntryResult (ErrorKind result, Dictionary<string, string> data) {
		Trace("Entry");
		// An INPUT_INVALID result becomes a communication error with an empty message and the
		// method returns, so ReportPinEntry never sees it and the data dictionary is dropped.
		// Every other result is converted and reported together with its data.
		if (result == ErrorKind.INPUT_INVALID) {
			Controller.reportErrorCommInternal(Error.INPUT_INVALID, string.Empty);
			return;
		}
		Controller.ReportPinEntry(DataConverter.AsShared(result), data);
	}
	
	public void onReturnPowerOffIccResult (bool success) {
		Trace("Entry");
		Controller.powerOffIccResultInternal(success);
	}
	
	public void onReturnPowerOnIccResult (bool success, Dictionary<string, string> data) {
		Trace("Entry");
		// Three values are read from the device dictionary, and the call below takes them in a
		// different order: ksn, then atr, then its length.
		string atr = DictionaryHelper2.GetValue(data, StringTable.Get(-1170972856));
		// No try block surrounds this conversion, unlike in onLogServerURLResult, so non-numeric
		// text throws out of the handler before powerOnIccResultInternal is reached.
		int atrLength = Convert.ToInt32(DictionaryHelper2.GetValue(data, StringTable.Get(-1170972862)));
		string ksn = DictionaryHelper2.GetValue(data, StringTable.Get(-1170972846));
		Controller.powerOnIccResultInternal(success, ksn, atr, atrLength);
	}
	
	public void onReturnTransactionResult (TransactionData result) {
		Trace("Entry");
		Controller.ReportTransactionResult(DataConverter.AsShared(result));
	}
	
	public void onError (ErrorCode error, string message) {
		Trace("Entry");
		// The overload with a message shares ReportSettingWithText with terminal-setting results;
		// the one without a message goes to ReportSettingStatus, as reader status does.
		Controller.ReportSettingWithText(DataConverter.AsShared(error), message);
	}
	
	public void onReturnDiagnostics (Dictionary<string, object> data) {
		Trace("Entry");
		Controller.ReportDictionary(DataConverter.AsShared(data));
	}
	
	public void onReceiveMsgString (string value) {
		Trace("Entry");
		Controller.ReportStringAsync(value);
	}
	
	public void onReturnReaderInfo (ReaderInfo info) {
		Trace("Entry");
		// Reader info carries no extra fields of its own here, so an empty details dictionary is
		// passed alongside it.
		Controller.ReportTransactionDetails(DataConverter.AsShared(info), new Dictionary<string, string>());
	}
	
	public void onError (ErrorCode error) {
		Trace("Entry");
		Controller.ReportSettingStatus(DataConverter.AsShared(error));
	}
	
	public void onReturnEncryptDataResult (Dictionary<string, ErrorCode> encryptedResult) {
		Trace("Entry");
		Controller.ReportDictionary(DataConverter.AsShared(encryptedResult));
	}
	
	public void onReceiveMsgDisplayMenu (Dictionary<int, string> items) {
		Trace("Entry");
		Controller.bypassAmountEntryInternal(items);
	}
	
	public void onReturnFirmwareVersion (string version) {
		Trace("Entry");
		Controller.LogDataString(version);
	}
	
	public void onReturnSetDimmerTimeResult (bool success, string message) {
		Trace("Entry");
		Controller.sendExtendedApduResultInternal(success, message);
	}
	
	public void onReturnToneSetting (ToneSetting setting) {
		Trace("Entry");
	}
	
	public void onReceiveMsgSendLog (double _percentage) {
		Trace("Entry");
	}
	
	public void onReturnCardInfo (CardInfo info) {
		Trace("Entry");
		Controller.ReportCardResult(DataConverter.AsShared(info));
	}
	
	public void onReceiveMsgAborted () {
		Trace("Entry");
	}
	
	public void onReturnConnectResult (bool success) {
		Trace("Entry");
		Controller.onConnectedResult(success);
	}
	
	public void onReceiveMsgHold () {
		Trace("Entry");
	}
	
	public void onReceiveMsgRelease () {
		Trace("Entry");
	}
	
	public void onLog (LogLevel level, string message) {
		Trace("Entry");
		// Log entries are routed through the same error-report method used for invalid PIN input,
		// with the level converted to the shared type.
		Controller.reportErrorCommInternal(DataConverter.AsShared(level), message);
	}
	
	public void onReceiveMsgNoOp (string value) {
		Trace("Entry");
		Controller.HandleNoOp(value);
	}
	
	public void onReturnResponse (Dictionary<string, object> data) {
		Trace("Entry");
		Controller.LogResponse(data);
	}
	
	public void onCommandResult (CommandType command, string message) {
		Trace("Entry");
	}
	
	public void onCommandResult (CommandType command, ExtraInfo extra, string message) {
		Trace("Entry");
	}
	
	public void onCommandResult (CommandType command, bool success) {
		Trace("Entry");
	}
	
	public void onReceiveMsgRestart () {
		Trace("Entry");
	}
	
	public void onReceiveMsgEnabled (bool enabled) {
		Trace("Entry");
	}
	
	public void onSendLogStart () {
		Trace("Entry");
		Controller.onSendLogStart();
	}
	
	public void onSendLogEnd () {
		Trace("Entry");
		Controller.onSendLogEnd();
	}
	
	public void onReturnCapk (CapkEntry entry) {
		Trace("Entry");
		// A single record goes to sendCapkDetailInternal, while the list overload below goes to
		// updateCAPKListInternal.
		Controller.sendCapkDetailInternal(DataConverter.AsShared(entry));
	}
	
	public void onReturnCapk (List<CapkEntry> entries) {
		Trace("Entry");
		// Each record is converted in list order into a new list; an empty input yields an empty
		// list that is still passed to the controller.
		List<CAPK> capks = new List<CAPK>();
		for (int i = 0; i < entries.Count; i++) {
			capks.Add(DataConverter.AsShared(entries[i]));
		}
		Controller.updateCAPKListInternal(capks);
	}
	
	public void onReturnKeyData (string value) {
		Trace("Entry");
		Controller.LogDataString(value);
	}
	
	public void onReturnSetKeyResult (bool success) {
		Trace("Entry");
		Controller.onSetKeyResult(success);
	}
	
	public void onReturnDeviceId (string value) {
		Trace("Entry");
		Controller.LogDataString(value);
	}
	
	public void onReturnResponse (Dictionary<string, string> data) {
		Trace("Entry");
		// Copies the string-valued dictionary into a new object-valued one so both
		// onReturnResponse overloads feed the same LogResponse; the caller's dictionary itself is
		// not changed.
		Controller.LogResponse(Enumerable.ToDictionary(data, entry => entry.Key, entry => (object)entry.Value));
	}
	
	public void onCancelCheckCardResult (bool _isNoResponseFromDevice, Dictionary<string, string> _dictionaryJSON) {
		Trace("Entry");
		// The two-argument cancel result goes to ReportFlagDetails, while the one-argument form
		// goes to ReportOnlineFlag.
		Controller.ReportFlagDetails(_isNoResponseFromDevice, _dictionaryJSON);
	}
	
	public void onArqcResult (bool _success, Dictionary<string, object> _data) {
		Trace("Entry");

        // Keys are copied into a list and sorted before the loop, so the loop walks its own list
        // while writing into _data rather than iterating the dictionary's key collection. Each key
        // is handled on its own, so the sort fixes only the visiting order, not the outcome.
        List<string> keys = Enumerable.ToList(_data.Keys);
        keys.Sort();

        foreach (string key in keys)
        {
            // Only values that are ErrorCode are rewritten, in place, with their shared form. All
            // other values pass through untouched, and the same, now modified, dictionary is
            // forwarded.
            if (DictionaryHelper2.GetValue(_data, key) is ErrorCode)
            {
                DictionaryHelper2.SetValue(_data, key, DataConverter.AsShared((ErrorCode)DictionaryHelper2.GetValue(_data, key)));
            }
        }

		Controller.ReportFlagDetails(_success, _data);
	}
	
	public void onDiagnosticInfoResult (bool _success, Dictionary<string, object> data) {
		Trace("Entry");

        // Performs the same in-place ErrorCode conversion as the object-valued onArqcResult, but
        // the result goes to ReportBoolDetails instead.
        List<string> keys = Enumerable.ToList(data.Keys);
        keys.Sort();

        foreach (string key in keys)
        {
            if (DictionaryHelper2.GetValue(data, key) is ErrorCode)
            {
                DictionaryHelper2.SetValue(data, key, DataConverter.AsShared((ErrorCode)DictionaryHelper2.GetValue(data, key)));
            }
        }

		Controller.ReportBoolDetails(_success, data);
	}
	
	public void onArqcResult (bool success, Dictionary<string, ErrorCode> data) {
		Trace("Entry");
		// With a typed dictionary, the whole map is converted by one AsShared call instead of key
		// by key.
		Controller.ReportFlagDetails(success, DataConverter.AsShared(data));
	}
	
	public void onDiagnosticInfoResult (bool success, Dictionary<string, ErrorCode> data) {
		Trace("Entry");
		Controller.ReportBoolDetails(success, DataConverter.AsShared(data));
	}
	
	public void onReturnFlagText (bool success, string message) {
		Trace("Entry");
		Controller.ReportFlagText(success, message);
	}
	
	public void onContinueSendLogAsync () {
		Trace("Entry");
		Controller.onContinueSendLogAsync();
	}
	
	public void onReturnResponse (ResponseData response, string message) {
		Trace("Entry");
		Controller.reportSessionErrorInternal(DataConverter.AsShared(response), message);
	}
	
	public void onReturnState (int state) {
		Trace("Entry");
		Controller.HandleStateReply(state);
	}
	
	public void onReceiveMsgIdle (bool flag) {
		Trace("Entry");
	}
	
	public void onReturnSettings (bool success, Dictionary<string, string> data) {
		Trace("Entry");
	}
	
	public void onReturnKeys (bool success, Dictionary<string, string> data) {
		Trace("Entry");
		// Both the success flag and the data are forwarded unchanged.
		Controller.sendNfcExchangeResultInternal(success, data);
	}
	
	public void onReceiveMsgBusy (bool flag) {
		Trace("Entry");
	}
	
	public void onReceiveMsgSleep (bool flag) {
		Trace("Entry");
	}
	
	public void onReceiveMsgWake (bool flag) {
		Trace("Entry");
	}
	
	public void onReturnSettings (Dictionary<string, string> data) {
		Trace("Entry");
	}
	
	public void onReceiveMsgReady (bool flag) {
		Trace("Entry");
	}
	
	public void onReceiveMsgWarning (string message) {
		Trace("Entry");
	}
	
	public void onReadBatchData (bool success, Dictionary<string, string> tlv) {
		Trace("Entry");
		Controller.onReadBatchData(success, tlv);
	}
	
	public void onReturnStatus (StatusCode status, Dictionary<string, object> data) {
		Trace("Entry");
		Controller.sendNfcDetectedAtrInternal(DataConverter.AsShared(status), data);
	}
	
	public void onReturnTerminalData (Dictionary<string, object> data) {
		Trace("Entry");
		// Both terminal-data overloads convert their dictionary and meet onReturnDeviceInfo and
		// onReceiveMsgConfirmationCodeVerified at HandleTerminalData, which also receives raw
		// string dictionaries from those two.
		Controller.HandleTerminalData(DataConverter.AsShared(data));
	}
	
	public void onReturnTerminalData (Dictionary<string, ErrorCode> data) {
		Trace("Entry");
		Controller.HandleTerminalData(DataConverter.AsShared(data));
	}
	
	public void onResetDevice () {
		Trace("Entry");
		Controller.onResetDevice();
	}
	
	public void onPowerButtonPressed () {
		Trace("Entry");
		Controller.NotifyPowerButtonPressed();
	}
	
	public void onDeviceReset (bool success, DeviceResetReason reason) {
		Trace("Entry");
		Controller.NotifyDeviceReset(success, reason);
	}
	
	public void onReturnAudioStatus () {
		Trace("Entry");
		Controller.ReportAudioStatus();
	}
	
	public void onReceiveMsgProgress (ProgressInfo info, int value) {
		Trace("Entry");
		Controller.sendAccountSelectionResultInternal(DataConverter.AsShared(info), value);
	}
	
	public void onReturnEnableResult (bool success) {
		Trace("Entry");
		// An enable result is reported as idle-finish, while the disable result below is reported
		// as idle waiting for card.
		Controller.setIdleFinishInternal(success);
	}
	
	public void onReturnDisableResult (bool success) {
		Trace("Entry");
		Controller.setIdleWaitingForCardInternal(success);
	}
	
	public void onCardReadStart () {
		Trace("Entry");
		Controller.NotifyCardReadStart();
	}
	
	public void onCardReadEnd () {
		Trace("Entry");
		Controller.NotifyCardReadEnd();
	}
	
	public void onPrintResult (DataBlock result) {
		Trace("Entry");
		Controller.ReportPrintResult(DataConverter.AsShared(result));
	}
	
	public void onStandbyEntered () {
		Trace("Entry");
		Controller.NotifyStandbyEntered();
	}
	
	public void onReturnEnableResult (bool success, string message) {
		Trace("Entry");
		// This overload carries a message and goes to the controller's own onReturnEnableResult
		// instead of the idle-finish path.
		Controller.onReturnEnableResult(success, message);
	}
	
	public void onReturnConfig (ConfigData config, Dictionary<string, object> data) {
		Trace("Entry");
		Controller.sendVasInfoRequestInternal(DataConverter.AsShared(config), data);
	}
	
	public void onDisconnected () {
		Trace("Entry");
		Controller.OnDeviceDisconnected();
	}
	
	public void onDisplayPrompt (EventPayload payload) {
		// From here on, handlers forward without calling Trace.
		Controller.ReportDisplayPrompt(DataConverter.AsShared(payload));
	}
	
	public void onReturnReaderStatus (ReaderStatus status) {
		Controller.ReportSettingStatus(DataConverter.AsShared(status));
	}
	
	public void onReturnStatusFlag (bool flag) {
		Controller.reportDeviceHereInternal(flag);
	}
	
	public void onReturnModeFlag (bool flag) {
		Controller.sendUpdateCapkResultInternal(flag);
	}
	
	public void onConfirmationCodeVerified (bool success, string message) {
		Controller.onConfirmationCodeVerified(success, message);
	}
	
	public void onReceiveMsgInfo (string message) {
		Controller.setCapkLocationInternal(message);
	}
	
	public void onReturnKeys (Dictionary<string, string> data) {
	}
	
	public void onReceiveMsgError (string message) {
	}
	
	public void onReturnAmountData (AmountData data) {
		Controller.ReportFunctionKey(DataConverter.AsShared(data));
	}
	
	public void onReceiveMsgFlag (string message, bool flag) {
		// Arguments are passed in swapped order: the flag first, then the message.
		Controller.updateCardholderNamesInternal(flag, message);
	}
	
	public void onReceiveMsgNotice (string message) {
	}
	
	public void onRequestUpdateFirmware (string currentFirmwareVersion, string availableFirmwareVersion) {
	}
	
	public void onReceiveMsgPair (string first, string second) {
	}
	
	public void onReturnPinEntryFlag (bool flag) {
		Controller.HandlePinEntryFlag(flag);
	}
	
	public void onReturnEncryptPinResult (bool success, string encryptedResult) {
		Controller.onReturnEncryptPinResult(success, encryptedResult);
	}
	
	public void onReturnApduResult (bool success, string apdu, string apduResponse) {
		// The command and its response are forwarded as two separate strings, together with the
		// success flag.
		Controller.onReturnApduResult(success, apdu, apduResponse);
	}
	
	public void onReturnSetResult (bool success, string message) {
		Controller.onReturnSetResult(success, message);
	}
	
	public void onReturnGetResult (bool success, string message) {
		Controller.onReturnGetResult(success, message);
	}
}
