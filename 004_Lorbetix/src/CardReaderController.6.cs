using System;
using System.Collections.Generic;

internal sealed partial class CardReaderController
{
    /// <summary>
    /// Whether the last card data went to a PIN pad in BU_PED mode (SendCardData sets it).
    /// </summary>
    internal static bool bus;

    /// <summary>
    /// The check-card modes by the byte EncodeByType gives them, from 1 on.
    /// </summary>
    private static readonly almelor.CheckCardMode[] ModesByCode = {
        almelor.CheckCardMode.SWIPE, almelor.CheckCardMode.INSERT, almelor.CheckCardMode.SWIPE_OR_INSERT,
        almelor.CheckCardMode.TAP, almelor.CheckCardMode.SWIPE_OR_TAP, almelor.CheckCardMode.INSERT_OR_TAP,
        almelor.CheckCardMode.SWIPE_OR_INSERT_OR_TAP, almelor.CheckCardMode.MANUAL_PAN_ENTRY, almelor.CheckCardMode.QR_CODE };

    /// <summary>
    /// A reply on the data channel becomes the callback its command expects. The reader answers a
    /// command with the same code, and asks for the next step of an EMV transaction with the code
    /// of the command that answers it: IndexCommand for the application, eme for the online
    /// result, ToggleOn for the final confirmation. The result byte is tag 89, the check-card mode
    /// tag 88, the application labels tag 388. Any other reply is a raw command's result. The
    /// tags are looked up as TlvParser writes them, and a label is its value as the parser gives it.
    /// </summary>
    internal void HandleMessage(CommandMessage message, bool isResend)
    {
        byte[] command = message.GetCommand();
        string hex = TlvCodec2.BytesToHex(message.GetData());
        Dictionary<string, string> fields = TlvParser.DecodeToTagMap(hex);
        IDeviceCallbacks callbacks = Session.Callbacks;
        if (callbacks == null)
        {
            return;
        }
        string result = StringUtil.foz(fields, Parsed(ResourceKeys.LookupText89));
        if (TlvParser2.Matches(command, CommandCodes.CheckCard) || TlvParser2.Matches(command, CommandCodes.eii) || TlvParser2.Matches(command, CommandCodes.eik))
        {
            string mode = StringUtil.foz(fields, Parsed(ResourceKeys.LookupText88));
            int code = mode == null ? 0 : Convert.ToByte(mode, 16);
            if (result != null)
            {
                callbacks.onReturnCheckCardResult((DataRecord)Convert.ToByte(result, 16), fields);
            }
            else if (code >= 1 && code <= ModesByCode.Length)
            {
                callbacks.onReceiveMsgCheckCard(ModesByCode[code - 1]);
            }
        }
        else if (TlvParser2.Matches(command, CommandCodes.Cancel) || TlvParser2.Matches(command, CommandCodes.emg) || TlvParser2.Matches(command, CommandCodes.emi))
        {
            callbacks.onCancelCheckCardResult(false);
        }
        else if (TlvParser2.Matches(command, CommandCodes.IndexCommand))
        {
            List<string> applications = new List<string>();
            foreach (TlvNode node in TlvParser.ParseTlv(message.GetData()))
            {
                applications.Add(node.afi);
            }
            callbacks.onReceiveMsgSelectApplication(applications, false);
        }
        else if (TlvParser2.Matches(command, CommandCodes.eme))
        {
            callbacks.onReceiveMsgRequestOnlineProcess();
        }
        else if (TlvParser2.Matches(command, CommandCodes.ToggleOn))
        {
            callbacks.onReceiveMsgRequestFinalConfirm();
        }
        else if (TlvParser2.Matches(command, CommandCodes.ejo) && result != null)
        {
            callbacks.onReturnTransactionResult((TransactionData)Convert.ToByte(result, 16));
            callbacks.onBatchData(fields);
        }
        else if (TlvParser2.Matches(command, CommandCodes.eja) && result != null)
        {
            callbacks.onPrintResult((DataBlock)Convert.ToByte(result, 16));
        }
        else if (TlvParser2.Matches(command, CommandCodes.StartEmv) || TlvParser2.Matches(command, CommandCodes.StartEmvMode)
            || TlvParser2.Matches(command, CommandCodes.ehj))
        {
            callbacks.onReturnDeviceInfo(fields);
        }
        else if (TlvParser2.Matches(command, CommandCodes.epk))
        {
            callbacks.onReturnStatusFlag(true);
        }
        else if (TlvParser2.Matches(command, CommandCodes.FID_POWER_OFF))
        {
            callbacks.onReceiveMsgSleep();
        }
        else if (TlvParser2.Matches(command, CommandCodes.erg))
        {
            callbacks.onStandbyEntered();
        }
        else if (TlvParser2.Matches(command, CommandCodes.Reset))
        {
            callbacks.onDeviceReset(result != null && Convert.ToByte(result, 16) == 0, Lorbetix.ValsaVel.ClassicDesktop.DeviceResetReason.DEVICE_RESET);
        }
        else if ((TlvParser2.Matches(command, CommandCodes.FID_GET_EMV_DEVICAUTH) || TlvParser2.Matches(command, CommandCodes.ero)) && result != null)
        {
            string account = StringUtil.foz(fields, Parsed(ResourceKeys.LookupText423));
            callbacks.onReceiveMsgProgress((ProgressInfo)Convert.ToByte(result, 16), account == null ? 0 : Convert.ToByte(account, 16));
        }
        else if (TlvParser2.Matches(command, CommandCodes.FID_SEND_KEY_VALUE_OPTION) && result != null)
        {
            callbacks.onReturnEnableResult(Convert.ToByte(result, 16) == 0);
        }
        else if (TlvParser2.Matches(command, CommandCodes.FID_CANCEL) && result != null)
        {
            callbacks.onReturnDisableResult(Convert.ToByte(result, 16) == 0);
        }
        else if (TlvParser2.Matches(command, CommandCodes.DisplayText) && result != null)
        {
            callbacks.onReturnFlagText(Convert.ToByte(result, 16) == 0, string.Empty);
        }
        else if (TlvParser2.Matches(command, CommandCodes.eov) && result != null)
        {
            callbacks.onReturnSetDimmerTimeResult(Convert.ToByte(result, 16) == 0, string.Empty);
        }
        else if (TlvParser2.Matches(command, CommandCodes.FID_GET_STATUS))
        {
            callbacks.onReturnSettings(fields);
        }
        else if (TlvParser2.Matches(command, CommandCodes.CurrencyCode) && result != null)
        {
            callbacks.onReturnConfirmAmountResult(Convert.ToByte(result, 16) == 0);
        }
        else if (Session.CommandCallbacks != null)
        {
            Session.CommandCallbacks.__n2193ac897680239bc534cec8(true, hex);
            Session.CommandCallbacks.__n2193ac897680239bc534cec8(fields);
        }
    }

    /// <summary>
    /// A tag as TlvParser writes it: BitConverter's text, less the separator the parser strips.
    /// </summary>
    internal static string Parsed(string tag)
    {
        return BitConverter.ToString(TlvCodec2.HexStringToBytes(tag)).Replace(StringTable.fns(-1170978182), string.Empty);
    }
}
