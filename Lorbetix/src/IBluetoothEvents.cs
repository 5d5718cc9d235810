using System.Collections.Generic;

/// <summary>
/// What the wisepad engine (PaymentTerminal) tells its listener: link events, replies and the
/// reader's requests, each on its own thread. ControllerForwarder implements it for the facade.
/// </summary>
internal interface IBluetoothEvents
{
    /// <summary>
    /// Bluetooth and USB each have their own connect and disconnect pair. A listener that tracks
    /// the link state needs all four.
    /// </summary>
    void OnBluetoothConnected();

    void OnBluetoothDisconnected();

    void OnUsbConnected();

    void OnUsbDisconnected();

    void OnWaitingForCard(wisepad_pcwd_ver1.CheckCardMode mode);

    /// <summary>
    /// Shares its name with the one-string form further down. An implementer must supply both, and
    /// a call with no argument always binds to this one.
    /// </summary>
    void __nf35803fcc012470596320b74();

    void OnCheckCardResult(CardReadInfo info, Dictionary<string, string> data);

    void OnCancelCheckCardResult(bool value);

    void OnEncryptResult(bool value, Dictionary<string, string> data);

    void __n916181db89e131eb3f7b86ae(ErrorInfo error, string text);

    void OnDeviceInfo(Dictionary<string, string> data);

    void OnTransactionResult(TrackRecord record, Dictionary<string, string> data);

    void OnBatchData(string text);

    /// <summary>
    /// Overloaded by the bool form below with the same name. The argument's type decides which one
    /// runs, so a string and a bool reach different handlers.
    /// </summary>
    void __n10f1cd21146c19a00a396456(string text);

    void OnReversalData(string text);

    void __n10f1cd21146c19a00a396456(bool value);

    void OnPinEntryResult(ChipInfo info, Dictionary<string, string> data);

    void OnPrintResult(EmvRecord record);

    void OnBatchDataFields(Dictionary<string, string> data);

    void OnUpdateTerminalSettingResult(TransactionRequest request);

    void OnReadTerminalSettingResult(TransactionRequest request, string text);

    void OnEnableInputAmountResult(bool value);

    void OnDisableInputAmountResult(bool value);

    void OnPhoneNumberResult(PinRecord record, string text);

    void OnEmvCardDataResult(bool value, string text);

    void OnInjectSessionKeyResult(bool value, Dictionary<string, string> data);

    void OnPowerOnIccResult(bool value, string first, string second, int length);

    void OnPowerOffIccResult(bool value);

    void OnApduResult(bool value, Dictionary<string, object> data);

    void OnRequestSelectApplication(List<string> items);

    void OnRequestSetAmount();

    void OnRequestDisplayText(CardSummary summary);

    void OnRequestOnlineProcess(string text);

    void OnRequestTerminalTime();

    void OnBatteryLow(PayloadInfo payload);

    void OnRequestClearDisplay();

    void __nc3b0a0c1bd7f7ea0d36eda51(string text);

    void __n7469bef50cf1c0fd62e5a8a5(string text);

    void OnRequestFinalConfirm();

    void __nf35803fcc012470596320b74(string text);

    void OnRequestPrintData(int count, bool value);

    void OnPrintDataEnd();

    void OnReaderAcknowledgement(ReaderState state);

    void OnError(DeviceError error, string text);

    void OnEmvCardNumber(bool value, string text);

    void OnCapkList(List<CapkRecord> records);

    void OnCapkDetail(CapkRecord record);

    void OnCapkLocation(string text);

    void OnUpdateCapkResult(bool value);

    void OnEmvReportList(Dictionary<string, string> data);

    void OnEmvReport(string text);

    void OnSessionInitialized();

    void OnSessionError(AuthRecord record, string text);
}
