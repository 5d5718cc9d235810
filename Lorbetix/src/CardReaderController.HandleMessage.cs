using System;
using System.Collections.Generic;

internal sealed partial class CardReaderController
{
    /// <summary>
    /// Whether the last card data went to a PIN pad in BU_PED mode (SendCardData sets it).
    /// </summary>
    internal static bool SentToBuPedPinPad;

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
    /// A cancel's result 0 is a check-card canceled; a PIN entry, however it ends (canceled,
    /// bypassed), answers with the PIN entry's code; result 0 is success for the other results.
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
        string result = StringUtil.Get(fields, Parsed(ResourceKeys.LookupText89));
        bool success = result == "00";
        if (TlvParser2.Matches(command, CommandCodes.CheckCard) || TlvParser2.Matches(command, CommandCodes.eii) || TlvParser2.Matches(command, CommandCodes.eik))
        {
            string mode = StringUtil.Get(fields, Parsed(ResourceKeys.LookupText88));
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
            callbacks.onCancelCheckCardResult(success);
        }
        else if (TlvParser2.Matches(command, CommandCodes.IndexCommand))
        {
            List<string> applications = new List<string>();
            foreach (TlvNode node in TlvParser.ParseTlv(message.GetData()))
            {
                applications.Add(node.ValueHex);
            }
            callbacks.onReceiveMsgSelectApplication(applications, false);
        }
        else if (TlvParser2.Matches(command, CommandCodes.eme) && !Pending(CommandCodes.eme))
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
        else if (TlvParser2.Matches(command, CommandCodes.Ack))
        {
            callbacks.onReturnStatusFlag(true);
        }
        else if (TlvParser2.Matches(command, CommandCodes.FID_POWER_OFF))
        {
            callbacks.onReceiveMsgSleep();
        }
        else if (TlvParser2.Matches(command, CommandCodes.esc))
        {
            callbacks.onStandbyEntered();
        }
        else if (TlvParser2.Matches(command, CommandCodes.Reset))
        {
            callbacks.onDeviceReset(success, Lorbetix.ValsaVel.ClassicDesktop.DeviceResetReason.DEVICE_RESET);
        }
        else if ((TlvParser2.Matches(command, CommandCodes.FID_GET_EMV_DEVICAUTH) || TlvParser2.Matches(command, CommandCodes.ero)) && result != null)
        {
            string account = StringUtil.Get(fields, Parsed(ResourceKeys.LookupText423));
            callbacks.onReceiveMsgProgress((ProgressInfo)Convert.ToByte(result, 16), account == null ? 0 : Convert.ToByte(account, 16));
        }
        else if (TlvParser2.Matches(command, CommandCodes.FID_SEND_KEY_VALUE_OPTION) && result != null)
        {
            callbacks.onReturnEnableResult(success);
        }
        else if (TlvParser2.Matches(command, CommandCodes.FID_CANCEL) && result != null)
        {
            callbacks.onReturnDisableResult(success);
        }
        else if (TlvParser2.Matches(command, CommandCodes.DisplayText) && result != null)
        {
            callbacks.onReturnFlagText(success, string.Empty);
        }
        else if (TlvParser2.Matches(command, CommandCodes.eov) && result != null)
        {
            callbacks.onReturnSetDimmerTimeResult(success, string.Empty);
        }
        else if (TlvParser2.Matches(command, CommandCodes.FID_GET_STATUS))
        {
            callbacks.onReturnSettings(fields);
        }
        else if (TlvParser2.Matches(command, CommandCodes.FID_SEND_CARD_DATA) && result != null)
        {
            callbacks.onReturnPinEntryResult((ErrorKind)Convert.ToByte(result, 16), fields);
        }
        else if ((TlvParser2.Matches(command, CommandCodes.ela) || TlvParser2.Matches(command, CommandCodes.ejg)) && result != null)
        {
            callbacks.onReceiveMsgProcessCardResult(success, fields);
        }
        else if ((TlvParser2.Matches(command, CommandCodes.Profile) || TlvParser2.Matches(command, CommandCodes.ProfileKeys)) && result != null)
        {
            callbacks.onReturnInjectSessionKeyResult(success, hex);
        }
        else if (TlvParser2.Matches(command, CommandCodes.epk) && result != null)
        {
            callbacks.onReturnPowerOnIccResult(success, CardData(message, -1170972856, -1170972862));
        }
        else if (TlvParser2.Matches(command, CommandCodes.eri) && result != null)
        {
            callbacks.onLogServerURLResult(success, CardData(message, -1170987424, -1170987395));
        }
        else if (TlvParser2.Matches(command, CommandCodes.erg) && result != null)
        {
            callbacks.onReturnPowerOffIccResult(success);
        }
        else if ((TlvParser2.Matches(command, CommandCodes.FID_VAS_SET_MERCHANT_CONFIG) || TlvParser2.Matches(command, CommandCodes.FID_VAS_DEBIT)) && result != null)
        {
            Dictionary<string, object> nfc = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> field in fields)
            {
                nfc.Add(field.Key, field.Value);
            }
            callbacks.onReturnStatus((StatusCode)Convert.ToByte(result, 16), nfc);
        }
        else if (TlvParser2.Matches(command, CommandCodes.eme))
        {
            // A settings write's result (a reply to eme while a write is pending): the tags the
            // reader refused, each with its ErrorCode. The write is known by what it carried: the
            // GPRS record, the WiFi fields, an AID's index, else terminal settings.
            Dictionary<string, ErrorCode> refused = new Dictionary<string, ErrorCode>();
            foreach (KeyValuePair<string, string> field in fields)
            {
                refused[field.Key] = (ErrorCode)Convert.ToByte(field.Value, 16);
            }
            if (Sent(ResourceKeys.LookupText236))
            {
                callbacks.onArqcResult(refused.Count == 0, refused);
            }
            else if (Sent(ResourceKeys.LookupText237) || Sent(ResourceKeys.LookupText238)
                || Sent(ResourceKeys.LookupText239) || Sent(ResourceKeys.LookupText240))
            {
                callbacks.onDiagnosticInfoResult(refused.Count == 0, refused);
            }
            else if (Sent(ResourceKeys.LookupText275))
            {
                callbacks.onReturnTerminalData(refused);
            }
            else
            {
                callbacks.onReturnEncryptDataResult(refused);
            }
        }
        else if (TlvParser2.Matches(command, CommandCodes.FID_HIC_SETUPTAGS) && Pending(CommandCodes.FID_HIC_SETUPTAGS))
        {
            // A settings read's result: the tags the reader holds, with their values. The read is
            // known by what it asked for: an AID's index, the GPRS record, the WiFi fields, else
            // the terminal settings of the DOL.
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> field in fields)
            {
                values[field.Key] = field.Value;
            }
            if (Sent(ResourceKeys.LookupText275))
            {
                callbacks.onReturnTerminalData(values);
            }
            else if (Reads(ResourceKeys.LookupText236))
            {
                callbacks.onArqcResult(values.Count > 0, values);
            }
            else if (Reads(ResourceKeys.LookupText237 + ResourceKeys.LookupText238 + ResourceKeys.LookupText240 + ResourceKeys.LookupText239))
            {
                callbacks.onDiagnosticInfoResult(values.Count > 0, values);
            }
            else
            {
                callbacks.onReturnUpdateTerminalSettingResult(fields.Count > 0 ? StatusInfo.SUCCESS : StatusInfo.TAG_NOT_FOUND, string.Concat(fields.Values));
            }
        }
        else if (TlvParser2.Matches(command, CommandCodes.emy))
        {
            // The CAPK list: one constructed field per key, its fields the key's.
            List<CapkRecord> capks = new List<CapkRecord>();
            foreach (TlvNode node in TlvParser.ParseTlv(message.GetData()))
            {
                Dictionary<string, string> capk = new Dictionary<string, string>();
                foreach (TlvNode child in node.Children)
                {
                    capk[child.Tag] = child.ValueHex;
                }
                capks.Add(Capk(capk));
            }
            callbacks.onReturnCapk(capks);
        }
        else if (TlvParser2.Matches(command, CommandCodes.ena))
        {
            callbacks.onReturnCapk(Capk(fields));
        }
        else if (TlvParser2.Matches(command, CommandCodes.SwipeMode) && result != null)
        {
            // The last transaction's card: its number after EnableSwipeMode, its data (the reply's
            // TLV) after DisableSwipeMode.
            if (Compressed)
            {
                callbacks.onReceiveMsgFlag(StringUtil.Get(fields, Parsed(ResourceKeys.LookupText90)), success);
            }
            else
            {
                callbacks.onReturnSetMasterKeyResult(success, hex);
            }
        }
        else if (TlvParser2.Matches(command, CommandCodes.TransactionDetails) && result != null)
        {
            callbacks.onReturnKeys(success, fields);
        }
        else if (TlvParser2.Matches(command, CommandCodes.CurrencyCode) && result != null)
        {
            callbacks.onReturnConfirmAmountResult(success);
        }
        else if (TlvParser2.Matches(command, CommandCodes.FID_EMV_ADD_CAPK))
        {
            callbacks.onReturnModeFlag(success);
        }
        else if (TlvParser2.Matches(command, CommandCodes.enc))
        {
            // The CAPK location found for the RID and index asked for; none found is empty.
            callbacks.onReceiveMsgInfo(StringUtil.Get(fields, Parsed(ResourceKeys.LookupText185)) ?? string.Empty);
        }
        else if (Session.CommandCallbacks != null)
        {
            Session.CommandCallbacks.OnRawCommandResult(true, hex);
            Session.CommandCallbacks.OnRawCommandFields(fields);
        }
    }

    /// <summary>
    /// The card's data in a reply (an ATR, a response APDU) and its length in bytes, under the
    /// keys the callback reads them by; empty when the reply has none.
    /// </summary>
    private static Dictionary<string, string> CardData(CommandMessage message, int dataKey, int lengthKey)
    {
        Dictionary<string, string> card = new Dictionary<string, string>();
        foreach (TlvNode node in TlvParser.ParseTlv(message.GetData()))
        {
            if (node.Tag == Parsed(ResourceKeys.LookupText235))
            {
                card.Add(StringTable.Get(dataKey), node.ValueHex);
                card.Add(StringTable.Get(lengthKey), Convert.ToInt32(node.Length, 16).ToString());
            }
        }
        return card;
    }

    /// <summary>
    /// Whether the command the reply ends (previousPacket) had this code.
    /// </summary>
    private static bool Pending(byte[] code)
    {
        return previousPacket != null && TlvParser2.Matches(previousPacket.GetCommand(), code);
    }

    /// <summary>
    /// Whether the pending command sent this tag (as hex, wrapped or not).
    /// </summary>
    private static bool Sent(string tag)
    {
        return TlvCodec2.BytesToHex(previousPacket.GetData()).IndexOf(tag, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Whether the pending command was SendTlv's or SendTlvList's read of exactly these tags.
    /// </summary>
    private static bool Reads(string tags)
    {
        return TlvCodec2.BytesToHex(previousPacket.GetData()).Equals(ResourceKeys.LookupTextTagList + TlvCodec2.EncodeLength(tags.Length / 2) + tags, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A CAPK from its fields, by the tags SendTransactionRecord writes them under.
    /// </summary>
    private static CapkRecord Capk(Dictionary<string, string> fields)
    {
        CapkRecord capk = new CapkRecord();
        capk.Rid = StringUtil.Get(fields, Parsed(ResourceKeys.LookupText190)) ?? string.Empty;
        capk.KeyType = StringUtil.Get(fields, Parsed(ResourceKeys.LookupText188)) ?? string.Empty;
        capk.KeyIndex = StringUtil.Get(fields, Parsed(ResourceKeys.LookupText25)) ?? string.Empty;
        capk.ExpiryDate = StringUtil.Get(fields, Parsed(ResourceKeys.LookupText185)) ?? string.Empty;
        capk.Modulus = StringUtil.Get(fields, Parsed(ResourceKeys.LookupText189)) ?? string.Empty;
        capk.Exponent = StringUtil.Get(fields, Parsed(ResourceKeys.LookupText186)) ?? string.Empty;
        capk.Checksum = StringUtil.Get(fields, Parsed(ResourceKeys.LookupText191)) ?? string.Empty;
        return capk;
    }

    /// <summary>
    /// A tag as TlvParser writes it: BitConverter's text, less the separator the parser strips.
    /// </summary>
    internal static string Parsed(string tag)
    {
        return BitConverter.ToString(TlvCodec2.HexStringToBytes(tag)).Replace(StringTable.fns(-1170978182), string.Empty);
    }
}
