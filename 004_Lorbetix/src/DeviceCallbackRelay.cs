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

    /// <summary>
    /// AudioRouteType has no amount-confirmation result either; the facade sends none this way.
    /// </summary>
    public void onReturnConfirmAmountResult(bool _isApprove)
    {
    }
}
