using System.Collections.Generic;

/// <summary>
/// What DeviceSession2 tells its listener: the reader's replies and requests and the engine's errors,
/// each overload under one of ten hashed names. EventSinkRelay passes them to DeviceController.
/// </summary>
internal interface EventSink
{
    /// <summary>
    /// The relay never passes kind on, so the controller hears only that a card is awaited,
    /// whatever the operation.
    /// </summary>
    void OnWaitingForCard(OperationKind kind);

    void OnCheckCardResult(ReadRequest request, Dictionary<string, string> data);

    void OnCancelCheckCardResult(bool flag);

    /// <summary>
    /// Overloads that share a hashed name differ only in their parameters, and EventSinkRelay
    /// chooses the controller method from those parameters. Changing a parameter list here changes
    /// where the event goes.
    /// </summary>
    void __n5349bc14ba191f29c679a80e(bool flag, Dictionary<string, string> data);

    void __n5349bc14ba191f29c679a80e(KeyType2 type, string text);

    void OnDeviceInfo(Dictionary<string, string> data);

    void OnCapkList(List<CardData> records);

    void OnCapkDetail(CardData record);

    void OnBatchData(string text);

    void OnTransactionResult(SessionRequest request);

    void OnPowerOnIccResult(bool flag, string first, string second, int number);

    void OnApduResult(bool flag, string text, int number);

    void OnApduResultWithoutLength(bool flag, string text);

    void OnEmvReportList(Dictionary<int, string> data);

    /// <summary>
    /// These two overloads differ only by the trailing int. The relay sends both to IgnoreEvent
    /// rather than to a Raise method.
    /// </summary>
    void __n5349bc14ba191f29c679a80e(WriteRequest request, string text, int number);

    void __n5349bc14ba191f29c679a80e(WriteRequest request, string text);

    void OnUpdateTerminalSettingResult(ResultCode code);

    void OnReadTerminalSettingResult(ResultCode code, string text);

    /// <summary>
    /// The dictionary is keyed by setting name, and the relay maps each status on its own.
    /// </summary>
    void OnUpdateTerminalSettingsResult(Dictionary<string, ResultCode> codes);

    void OnReadTerminalSettingsResult(Dictionary<string, object> data);

    void OnRequestSelectApplication(List<string> items);

    void OnRequestSetAmount();

    void __n5349bc14ba191f29c679a80e(ControlCommand command);

    void OnReaderAcknowledgement(AuthMode mode);

    /// <summary>
    /// ErrorCode2 reaches the controller by member name, so its names must stay in step with
    /// CardData2.
    /// </summary>
    void OnError(ErrorCode2 error, string text);

    void OnEncryptResult(bool flag, Dictionary<string, string> data);

    void __n0d68158c2a075bc358cb5f4a(bool flag);

    void OnDeviceInfoContinued(Dictionary<string, string> data);

    void __n0d68158c2a075bc358cb5f4a(string text);

    void OnEmvCardDataResult(bool flag, string text);

    void __n0d68158c2a075bc358cb5f4a(bool flag, string text, int number);

    void __n0d68158c2a075bc358cb5f4a();

    void OnReversalData(string text);

    void OnPowerOffIccResult(bool flag);

    void OnEmvCardNumber(bool flag, string text);

    void OnRequestAmountConfirm(Dictionary<string, string> data);

    void __ndf5abded11444638c4155ba3(string text);

    void __ndf5abded11444638c4155ba3(bool flag);

    void __ndf5abded11444638c4155ba3();

    void OnRequestOnlineProcess(string text);

    void OnUpdateCapkResult(bool flag);

    void __n239ba9a5cecd46276110264a();

    void __na04f00975d21ec4027013cff(string text);

    void __na04f00975d21ec4027013cff();

    void __n97c39ebd052a5c8abf1c6b9f(string text);

    void OnRequestFinalConfirm();

    void __n918f815e907275d40c259577(string text);

    void OnCapkLocation(string text);

    void OnEmvReport(string text);
}
