using System.Collections.Generic;

/// <summary>
/// What the engine (AudioHost) reports to its user. CallbackAdapter implements these as its public
/// methods of the same names; the members are those the engine raises.
/// </summary>
internal interface IDeviceCallbacks
{
    void onLog(LogLevel level, string message);

    void onError(ErrorCode error, string message);

    void onReturnCardInfo(CardInfo info);

    void onReturnConnectResult(bool success);

    void onUsbDisconnected();

    void onReturnDeviceInfo(Dictionary<string, string> _object);

    void onReceiveMsgCheckCard(almelor.CheckCardMode mode);

    void onReturnCheckCardResult(DataRecord result, Dictionary<string, string> data);

    void onCancelCheckCardResult(bool _isNoResponseFromDevice);

    void onReceiveMsgSelectApplication(List<string> applications, bool flag);

    void onReceiveMsgRequestOnlineProcess();

    void onReceiveMsgRequestFinalConfirm();

    void onReturnTransactionResult(TransactionData result);

    void onBatchData(Dictionary<string, string> tlv);

    void onPrintResult(DataBlock result);

    void onReturnStatusFlag(bool flag);

    void onReceiveMsgSleep();

    void onStandbyEntered();

    void onDeviceReset(bool success, Lorbetix.ValsaVel.ClassicDesktop.DeviceResetReason reason);

    void onReceiveMsgProgress(ProgressInfo info, int value);

    void onReturnEnableResult(bool success);

    void onReturnDisableResult(bool success);

    void onReturnFlagText(bool success, string message);

    void onReturnSetDimmerTimeResult(bool success, string message);

    void onReturnSettings(Dictionary<string, string> data);
    void onReturnPinEntryResult(ErrorKind result, Dictionary<string, string> data);

    void onReceiveMsgProcessCardResult(bool _isOnlineRequired, Dictionary<string, string> _dataJSON);

    void onReturnInjectSessionKeyResult(bool _isSuccess, string _encryptionType);

    void onReturnPowerOnIccResult(bool success, Dictionary<string, string> data);

    void onReturnPowerOffIccResult(bool success);

    void onLogServerURLResult(bool _success, Dictionary<string, string> data);

    void onReturnStatus(StatusCode status, Dictionary<string, object> data);

    void onReturnUpdateTerminalSettingResult(StatusInfo status, string tag);

    void onReturnEncryptDataResult(Dictionary<string, ErrorCode> encryptedResult);

    /// <summary>
    /// Overloaded on the dictionary's value type only. Generic dictionaries are not covariant, so a
    /// Dictionary&lt;string, ErrorCode&gt; binds here, a Dictionary&lt;string, object&gt; binds to
    /// the next member, and neither converts to the other.
    /// </summary>
    void onReturnTerminalData(Dictionary<string, ErrorCode> data);

    void onReturnTerminalData(Dictionary<string, object> data);

    /// <summary>
    /// Same split as onReturnTerminalData: the dictionary's value type alone picks between this
    /// overload and the next.
    /// </summary>
    void onArqcResult(bool success, Dictionary<string, ErrorCode> data);

    void onArqcResult(bool _success, Dictionary<string, object> _data);

    /// <summary>
    /// Again split by value type, so an implementer has to supply both forms.
    /// </summary>
    void onDiagnosticInfoResult(bool success, Dictionary<string, ErrorCode> data);

    void onDiagnosticInfoResult(bool _success, Dictionary<string, object> data);

    /// <summary>
    /// One record binds here and a List&lt;CapkRecord&gt; binds to the next overload, so single and
    /// list results reach different handlers.
    /// </summary>
    void onReturnCapk(CapkRecord entry);

    void onReturnCapk(List<CapkRecord> entries);

    void onReturnSetMasterKeyResult(bool success, string message);

    void onReceiveMsgFlag(string message, bool flag);

    void onReturnKeys(bool success, Dictionary<string, string> data);

    void onComplete();

    void onReturnConfirmAmountResult(bool _isApprove);

    void onReturnModeFlag(bool flag);

    void onReceiveMsgInfo(string message);
}
