using System;
using System.Collections.Generic;

/// <summary>
/// DeviceController's relay for the host engine's callbacks (AudioHost, when DeviceController
/// drives it): each goes to the DeviceController method that raises the same event on its listener.
/// The engine reports its errors as log levels; those of a failed command reach the listener as
/// errors, the rest of the log stays with the engine.
/// </summary>
internal sealed class DeviceCallbackRelay : IDeviceCallbacks
{
    private readonly DeviceController controller;

    internal DeviceCallbackRelay(DeviceController controller)
    {
        this.controller = controller;
    }

    public void onLog(LogLevel level, string message)
    {
        CardData2 error;
        switch (level)
        {
            case LogLevel.NotConnected:
            case LogLevel.NOT_CONNECTED:
                error = CardData2.NotConnected;
                break;
            case LogLevel.DeviceBusy:
            case LogLevel.DEVICE_BUSY:
                error = CardData2.DeviceBusy;
                break;
            case LogLevel.Timeout:
                error = CardData2.Timeout;
                break;
            case LogLevel.CommandNotSupported:
                error = CardData2.CommandNotAvailable;
                break;
            case LogLevel.InvalidInput:
            case LogLevel.INVALID_FORMAT:
                error = CardData2.InputInvalid;
                break;
            case LogLevel.CommError:
            case LogLevel.DeviceError:
            case LogLevel.Error:
                error = CardData2.CommandFailed;
                break;
            default:
                return;
        }
        controller.RaiseResult(error, message);
    }

    public void onError(ErrorCode error, string message)
    {
        controller.RaiseResult(error == ErrorCode.INVALID_TLV_FORMAT ? CardData2.InputInvalidFormat : CardData2.InputInvalid, message);
    }

    public void onReturnCardInfo(CardInfo info)
    {
        controller.RaiseResult(info == CardInfo.Inserted ? ReaderData.INSERTED_CARD : ReaderData.NO_CARD);
    }

    /// <summary>
    /// A host session that starts is the USB reader reached through the TLV protocol; one that
    /// fails falls back like an unplugged reader.
    /// </summary>
    public void onReturnConnectResult(bool success)
    {
        if (success)
        {
            controller.RaiseWaiting();
        }
        else
        {
            controller.RaiseCancel();
        }
    }

    public void onUsbDisconnected()
    {
        controller.RaiseCancel();
    }

    public void onReturnDeviceInfo(Dictionary<string, string> _object)
    {
        controller.RaiseResult(_object);
    }

    public void onReceiveMsgCheckCard(almelor.CheckCardMode mode)
    {
        controller.RaiseResult(DataConverter.ByName<emvswipeapi_pcwd.CheckCardMode>(mode));
    }

    public void onReturnCheckCardResult(DataRecord result, Dictionary<string, string> data)
    {
        controller.RaiseResult((ReaderData)result, data);
    }

    public void onCancelCheckCardResult(bool _isNoResponseFromDevice)
    {
        controller.RaiseResult(_isNoResponseFromDevice);
    }

    public void onReceiveMsgSelectApplication(List<string> applications, bool flag)
    {
        controller.RaiseResult(applications);
    }

    public void onReceiveMsgRequestOnlineProcess()
    {
        controller.RaiseNotify(string.Empty);
    }

    public void onReceiveMsgRequestFinalConfirm()
    {
        controller.RaiseMessage();
    }

    public void onReturnTransactionResult(TransactionData result)
    {
        controller.RaiseResult((ReaderEvent)result);
    }

    public void onBatchData(Dictionary<string, string> tlv)
    {
        controller.RaiseResult(DeviceController.SerializeMap(tlv));
    }

    /// <summary>
    /// DeviceController has no printer: AudioRouteType has no print event to raise.
    /// </summary>
    public void onPrintResult(DataBlock result)
    {
    }

    public void onReturnStatusFlag(bool flag)
    {
        controller.RaiseRequest(flag);
    }

    /// <summary>
    /// AudioRouteType has no power-down, account-selection, display-string or LED result to raise.
    /// </summary>
    public void onReceiveMsgSleep()
    {
    }

    public void onStandbyEntered()
    {
        controller.RaiseDetached();
    }

    public void onDeviceReset(bool success, Lorbetix.ValsaVel.ClassicDesktop.DeviceResetReason reason)
    {
        controller.RaiseResult(success, reason);
    }

    public void onReceiveMsgProgress(ProgressInfo info, int value)
    {
    }

    public void onReturnEnableResult(bool success)
    {
    }

    public void onReturnDisableResult(bool success)
    {
    }

    public void onReturnFlagText(bool success, string message)
    {
    }

    public void onReturnSetDimmerTimeResult(bool success, string message)
    {
    }

    /// <summary>
    /// The device status, the second part of the device info that DeviceController merges.
    /// </summary>
    public void onReturnSettings(Dictionary<string, string> data)
    {
        controller.RaiseUpdate(data);
    }

    public void onReturnPinEntryResult(ErrorKind result, Dictionary<string, string> data)
    {
        controller.RaiseResult((ParamSet)result, System.Linq.Enumerable.ToDictionary(data, entry => entry.Key, entry => (object)entry.Value));
    }

    public void onReceiveMsgProcessCardResult(bool _isOnlineRequired, Dictionary<string, string> _dataJSON)
    {
        controller.RaiseUpdate(_isOnlineRequired, _dataJSON);
    }

    /// <summary>
    /// The facade refuses injectSessionKey on this route, and AudioRouteType has no session-key
    /// event: nothing to raise.
    /// </summary>
    public void onReturnInjectSessionKeyResult(bool _isSuccess, string _encryptionType)
    {
    }

    /// <summary>
    /// The ATR and its KSN under the keys CallbackAdapter reads them by.
    /// </summary>
    public void onReturnPowerOnIccResult(bool success, Dictionary<string, string> data)
    {
        controller.RaiseResult(success, DictionaryHelper2.GetValue(data, StringTable.Get(-1170972846)), DictionaryHelper2.GetValue(data, StringTable.Get(-1170972856)),
            Convert.ToInt32(DictionaryHelper2.GetValue(data, StringTable.Get(-1170972862))));
    }

    public void onReturnPowerOffIccResult(bool success)
    {
        controller.RaiseStatus(success);
    }

    public void onLogServerURLResult(bool _success, Dictionary<string, string> data)
    {
        controller.RaiseResult(_success, DictionaryHelper2.GetValue(data, StringTable.Get(-1170987424)), Convert.ToInt32(DictionaryHelper2.GetValue(data, StringTable.Get(-1170987395))));
    }

    /// <summary>
    /// AudioRouteType has no NFC detection event to raise.
    /// </summary>
    public void onReturnStatus(StatusCode status, Dictionary<string, object> data)
    {
    }

    /// <summary>
    /// The settings and CAPK results: the statuses in the order both enums share, a refused tag's
    /// ErrorCode as the status the facade gives it, a key by the fields Converter reads back.
    /// </summary>
    public void onReturnUpdateTerminalSettingResult(StatusInfo status, string tag)
    {
        controller.RaiseResult((ResultItem)status, tag);
    }

    public void onReturnEncryptDataResult(Dictionary<string, ErrorCode> encryptedResult)
    {
        controller.RaiseResult(Statuses(encryptedResult));
    }

    public void onReturnTerminalData(Dictionary<string, ErrorCode> data)
    {
        controller.RaiseUpdate(Statuses(data));
    }

    public void onReturnTerminalData(Dictionary<string, object> data)
    {
        controller.RaiseUpdate(data);
    }

    /// <summary>
    /// The facade sends no GPRS or WiFi command through DeviceController.
    /// </summary>
    public void onArqcResult(bool success, Dictionary<string, ErrorCode> data)
    {
    }

    public void onArqcResult(bool _success, Dictionary<string, object> _data)
    {
    }

    public void onDiagnosticInfoResult(bool success, Dictionary<string, ErrorCode> data)
    {
    }

    public void onDiagnosticInfoResult(bool _success, Dictionary<string, object> data)
    {
    }

    public void onReturnCapk(CapkRecord entry)
    {
        controller.RaiseResult(Slots(entry));
    }

    public void onReturnCapk(List<CapkRecord> entries)
    {
        controller.RaiseResult(entries.ConvertAll(Slots));
    }

    public void onReturnSetMasterKeyResult(bool success, string message)
    {
        controller.RaiseUpdate(success, message);
    }

    public void onReceiveMsgFlag(string message, bool flag)
    {
        controller.RaiseStatus(flag, message);
    }

    /// <summary>
    /// AudioRouteType has no NFC exchange event to raise.
    /// </summary>
    public void onReturnKeys(bool success, Dictionary<string, string> data)
    {
    }

    /// <summary>
    /// AudioRouteType has no session event to raise.
    /// </summary>
    public void onComplete()
    {
    }

    /// <summary>
    /// AudioRouteType has no amount-confirmation result either; the facade sends none this way.
    /// </summary>
    public void onReturnConfirmAmountResult(bool _isApprove)
    {
    }

    /// <summary>
    /// The add-CAPK result and the CAPK location found.
    /// </summary>
    public void onReturnModeFlag(bool flag)
    {
        controller.RaiseNotify(flag);
    }

    public void onReceiveMsgInfo(string message)
    {
        controller.RaiseData(message);
    }

    private static Dictionary<string, ResultItem> Statuses(Dictionary<string, ErrorCode> data)
    {
        Dictionary<string, ResultItem> statuses = new Dictionary<string, ResultItem>();
        foreach (KeyValuePair<string, ErrorCode> entry in data)
        {
            statuses[entry.Key] = entry.Value == ErrorCode.INVALID_TLV_FORMAT ? ResultItem.TLV_INCORRECT : ResultItem.TAG_NOT_ALLOWED_TO_ACCESS;
        }
        return statuses;
    }

    private static CardData Slots(CapkRecord capk)
    {
        CardData slots = new CardData();
        slots.DataField02 = capk.Rid;
        slots.DataField03 = capk.Index;
        slots.DataField04 = capk.Exponent;
        slots.DataField05 = capk.Modulus;
        slots.DataField06 = capk.Checksum;
        return slots;
    }
}
