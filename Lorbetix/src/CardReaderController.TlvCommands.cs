/*
 * Builds reader commands and queues them on the transport. Most methods validate their input,
 * encode each value as a hex TLV string (tag, then `EncodeLength` of the value's byte count, then
 * the value), turn that hex into bytes, and wrap it in a `CommandMessage` for
 * `Channel.PHONE_TO_RDR` with `DefaultFlag`. They do this while holding `syncLock`, zero
 * `SendCount`, keep the message in `CurrentMessage` and pass it to `transport.enqueue`. Bad input
 * is reported through `Session.getLog` and the method returns without queuing anything. Some entry
 * points only hand the work to a helper object built from `Session`, this controller and
 * `transport`, or start engine work outside the lock.
 */
using CapkEntry = CapkRecord;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lorbetix.ValsaVel.ClassicDesktop;
using Lorbetix.BBDevice.ClassicDesktop;

internal sealed partial class CardReaderController {

    /// <summary>
    /// Sends `FID_HIC_SETUPTAGS` with two TLVs: the caller's tag under `LookupText275`, then a
    /// fixed tag list under `LookupTextTagList`. The tag must be hex and is forced to exactly 8 hex
    /// characters (4 bytes) before encoding.
    /// </summary>
    internal void InjectKey (String tag)
    {
      Log ("BBDC.f_getICCTags: -->");
      // `CanSend` and `IsReady` are checked inside the lock, so the checks and the later update of
      // `SendCount` and `CurrentMessage` happen as one step for every sender here that takes
      // `syncLock`.
      lock (syncLock) {
        if (!CanSend ())
          return;
        if (!IsReady ())
          return;
        if (!TlvCodec2.IsValidHex (tag)) {
          Session.getLog (LogLevel.INVALID_FORMAT, "In ValsaVelController.f_getICCTags, TAGs are not all in hex format, return");
          return;
        }
        string str_data = tag;
        // Longer input keeps only its rightmost 8 characters: "123456789A" becomes "3456789A".
        if (str_data.Length > 8)
          str_data = str_data.Substring (str_data.Length - 8);
        // Shorter input is left-padded with zeros: "1A" becomes "0000001A". The value is always 4
        // bytes, so the length field below always encodes 4.
        while (str_data.Length < 8)
          str_data = "0" + str_data;
        string TLVContent = string.Empty;
        // The hex length is divided by 2 because `EncodeLength` takes a byte count, not a
        // character count. This pattern recurs throughout the file.
        TLVContent = TLVContent + ResourceKeys.LookupText275 + TlvCodec2.EncodeLength (str_data.Length / 2) + str_data;
        // Fixed resource strings joined in this exact order form the value of the second TLV. Its
        // length is again hex characters divided by 2, so the joined string is treated as whole
        // bytes.
        string tagList = ResourceKeys.LookupText23 + ResourceKeys.LookupText276 + ResourceKeys.LookupText277 + ResourceKeys.LookupText278 + ResourceKeys.LookupText279 + ResourceKeys.LookupText280 + ResourceKeys.LookupText281 + ResourceKeys.LookupText282 + ResourceKeys.LookupText283 + ResourceKeys.LookupText284 + ResourceKeys.LookupText285 + ResourceKeys.LookupText286 + ResourceKeys.LookupText287 + ResourceKeys.LookupText288 + ResourceKeys.LookupText289;
        TLVContent = TLVContent + ResourceKeys.LookupTextTagList + TlvCodec2.EncodeLength (tagList.Length / 2) + tagList;
        SendCount = 0;
        // The hex string becomes the payload bytes only after both TLVs are complete. A validation
        // failure above returns before `CurrentMessage` is replaced.
        CurrentMessage = new CommandMessage (CommandCodes.FID_HIC_SETUPTAGS, DefaultFlag, Channel.PHONE_TO_RDR, TlvCodec2.HexStringToBytes (TLVContent));
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Sends the fixed template `LookupText236`. That value is in `SendTlv`'s allow list, so the
    /// range check there does not apply to it.
    /// </summary>
    internal void SendDefaultTlv ()
    {
      SendTlv (ResourceKeys.LookupText236);
    }

    /// <summary>
    /// Sends one template as the value of a `LookupTextTagList` TLV under `FID_HIC_SETUPTAGS`. The
    /// template must be non-empty, even-length hex that `SplitTlvList` sees as exactly one element.
    /// It must also either match a fixed allow list or, read as a hex integer, fall between
    /// 14648320 and 14648447.
    /// </summary>
    internal void SendTlv (String template)
    {
      Log ("BBDC.f_setPinBlockTemplate: -->");
      lock (syncLock) {
        if (!CanSend ()) return;
        // An empty or odd-length string is rejected before the hex check, because hex bytes come
        // in pairs. A 5-character template fails here.
        if (template.Length == 0 || template.Length % 2 != 0) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          return;
        }
        if (!TlvCodec2.IsValidHex (template)) {
          Session.getLog (LogLevel.INVALID_FORMAT, "Template is not in hex format, return.");
          return;
        }

        int tag;
        List<string> tags_tlv1 = TlvCodec2.SplitTlvList (template);
        // More than one element is not treated as an error code. The template is passed to
        // `Session.printLog` and nothing is sent.
        if (tags_tlv1.Count > 1) {
          Session.printLog (template);
          return;
        }
        if (tags_tlv1.Count == 0) {
          Session.getLog (ErrorCode.INVALID_TLV_FORMAT, string.Empty);
          return;
        }
        // If parsing throws, the exception is logged and `tag` stays 0. Zero is below the range in
        // the next check, so only the allow list can still let such a template through.
        tag = 0;
        try {
          tag = IntegerParser.ParseIntWithBase (template, 16);
        } catch (Exception) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
        }
        // The template is compared as a whole string against this fixed set of table and resource
        // values. Any match skips the numeric range test.
        if (!StringUtil.AreEqual (template, StringTable.Get (-1170955275)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956274)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956261)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956268)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956255)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956230)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956233)) && !StringUtil.AreEqual (template, ResourceKeys.LookupText236) && !StringUtil.AreEqual (template, StringTable.Get (-1170956224)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956193)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956182)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956167)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956172)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956157)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956130)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956117)) && !StringUtil.AreEqual (template, ResourceKeys.LookupText265) && !StringUtil.AreEqual (template, ResourceKeys.LookupText266) && !StringUtil.AreEqual (template, ResourceKeys.LookupText268) && !StringUtil.AreEqual (template, StringTable.Get (-1170956124)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956109)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956082)) && !StringUtil.AreEqual (template, StringTable.Get (-1170956067)) && !StringUtil.AreEqual (template, ResourceKeys.LookupText340) && !StringUtil.AreEqual (template, ResourceKeys.LookupText391)) {
          // The inclusive range 14648320 to 14648447 covers 128 values. A template whose hex value
          // is 14648330 passes, and one worth 14648448 is logged with INVALID_FORMAT and not sent.
          if (tag < 14648320 || tag > 14648447) {
            Session.getLog (LogLevel.INVALID_FORMAT, "Template " + template + " is not safe.");
            return;
          }
        }
        string str_data = string.Empty;
        // The template is sent unchanged as the value. A 6-character template gives a length field
        // of `EncodeLength(3)`.
        string TLVContent2 = str_data + ResourceKeys.LookupTextTagList + TlvCodec2.EncodeLength (template.Length / 2) + template;
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_HIC_SETUPTAGS, DefaultFlag, Channel.PHONE_TO_RDR, TlvCodec2.HexStringToBytes (TLVContent2));
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// The list form of `SendTlv`. It also requires `IsReady`, splits the string with
    /// `SplitTlvList` and checks every element against the same allow list and range. The first
    /// element that fails aborts the whole send. If all pass, the original concatenated string is
    /// sent unchanged.
    /// </summary>
    internal void SendTlvList (String templates)
    {
      lock (syncLock) {
        if (!CanSend ())
          return;
        if (!IsReady ())
          return;
        if (templates.Length == 0 || templates.Length % 2 != 0) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          return;
        }
        if (!TlvCodec2.IsValidHex (templates)) {
          Session.getLog (LogLevel.INVALID_FORMAT, "Template is not in hex format, return.");
          return;
        }
        List<string> stringList = TlvCodec2.SplitTlvList (templates);
        // With one or more elements each is checked. With none, `INVALID_TLV_FORMAT` is logged. A
        // list that splits into several elements is accepted here, unlike in `SendTlv`.
        if (stringList.Count > 0) {
          {
            for (int index = 0; index < stringList.Count; ++index) {
              string s = StringUtil.GetItem (stringList, index);
              int num = 0;
              try {
                // A parse failure leaves `num` at 0 for this element, so it passes only if it is
                // on the allow list.
                num = IntegerParser.ParseIntWithBase (s, 16);
              } catch (Exception) {
                Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              }
              if (!StringUtil.AreEqual (s, StringTable.Get (-1170955275)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956274)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956261)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956268)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956255)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956230)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956233)) && !StringUtil.AreEqual (s, ResourceKeys.LookupText236) && !StringUtil.AreEqual (s, StringTable.Get (-1170956224)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956193)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956182)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956167)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956172)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956157)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956130)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956117)) && !StringUtil.AreEqual (s, ResourceKeys.LookupText265) && !StringUtil.AreEqual (s, ResourceKeys.LookupText266) && !StringUtil.AreEqual (s, ResourceKeys.LookupText268) && !StringUtil.AreEqual (s, StringTable.Get (-1170956124)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956109)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956082)) && !StringUtil.AreEqual (s, StringTable.Get (-1170956067)) && !StringUtil.AreEqual (s, ResourceKeys.LookupText340) && !StringUtil.AreEqual (s, ResourceKeys.LookupText391)) {
                // Returning from inside the loop abandons the whole list. Elements already checked
                // are not sent either.
                if (num < 14648320 || num > 14648447) {
                  Session.getLog (LogLevel.INVALID_FORMAT, "Template " + s + " is not safe.");
                  return;
                }
              }
            }
          }
        }
        else if (stringList.Count == 0) {
          Session.getLog (ErrorCode.INVALID_TLV_FORMAT, string.Empty);
          return;
        }
        string str2 = string.Empty;
        // The single length field covers the whole input. Three 3-byte elements give
        // `EncodeLength(9)`.
        str2 = str2 + ResourceKeys.LookupTextTagList + TlvCodec2.EncodeLength (templates.Length / 2) + templates;
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_HIC_SETUPTAGS, DefaultFlag, Channel.PHONE_TO_RDR, TlvCodec2.HexStringToBytes (str2));
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Joins four resource templates in the order 237, 238, 240, 239 and runs them through all of
    /// `SendTlvList`'s checks, including `IsReady`.
    /// </summary>
    internal void SendDefaultTlvList ()
    {
      SendTlvList (ResourceKeys.LookupText237 + ResourceKeys.LookupText238 + ResourceKeys.LookupText240 + ResourceKeys.LookupText239);
    }

    /// <summary>
    /// Encodes the integer with `EncodeByType` as an `int` and sends it as one TLV under
    /// `LookupText109` with `FID_ESN_SET_UNENROLLMENT`. The length field follows whatever hex width
    /// `EncodeByType` produces.
    /// </summary>
    internal void SendAmount (int _day)
    {
      Log ("BBDC.f_setESN: -->");
      lock (syncLock) {
        if (!CanSend ())
          return;

        string str_data = string.Empty;
        string str2 = TlvCodec2.EncodeByType ((object) _day, typeof (int));
        string TLVContent = str_data + ResourceKeys.LookupText109 + TlvCodec2.EncodeLength (str2.Length / 2) + str2;

        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_ESN_SET_UNENROLLMENT, DefaultFlag, Channel.PHONE_TO_RDR, TlvCodec2.HexStringToBytes (TLVContent));
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Maps option 0 to 3 to a one-byte table value under tag `LookupText423` and sends it with
    /// `FID_GET_EMV_DEVICAUTH`. Any other option, negative included, is logged and not sent.
    /// </summary>
    internal void SendMenuChoice (int _option)
    {
      lock (syncLock) {
        if (!CanSend ())
          return;
        string data = string.Empty;

        // Each branch declares length 1, so each table value is expected to be one byte (two hex
        // characters). Option 0 uses the same table entry that `SendEnableFlag` sends for true.
        if (_option == 0)
          data = ResourceKeys.LookupText423 + TlvCodec2.EncodeLength (1) + StringTable.Get (-1170983963);
        else if (_option == 1)
          data = ResourceKeys.LookupText423 + TlvCodec2.EncodeLength (1) + StringTable.Get (-1170956046);
        else if (_option == 2)
          data = ResourceKeys.LookupText423 + TlvCodec2.EncodeLength (1) + StringTable.Get (-1170956019);
        else if (_option == 3)
          data = ResourceKeys.LookupText423 + TlvCodec2.EncodeLength (1) + StringTable.Get (-1170956028);
        else
        {
          // `SendCount` and `CurrentMessage` are left untouched on this path.
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          return;
        }
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_GET_EMV_DEVICAUTH, DefaultFlag,
          Channel.PHONE_TO_RDR, TlvCodec2.HexStringToBytes (data));
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Builds a `FID_VAS_GET_DATA` payload from the dictionary in a fixed order. "merchantId" is
    /// required, and two `ReaderMessages` keys are optional. Each present value goes through
    /// `EncodeField`, whose null result means the value could not be encoded for that tag.
    /// </summary>
    internal void SendPaymentFields (Dictionary<String, Object> orderInfo)
    {
      Log ("BBDC.f_getVASData: -->");
      lock (syncLock) {
        if (!CanSend ()) return;
        Object obj;
        string str_data = string.Empty;
        try {
          // A missing merchantId is a format error, so this command is never sent without it.
          obj = StringUtil.GetValue (orderInfo, "merchantId");
          if (obj != null) {
            string str2 = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText96);
            if (str2 != null)
              str_data += str2;
            else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          } else {
            Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
            return;
          }
          // The optional fields are only encoded when present. A value that fails to encode aborts
          // the send and logs a message naming that key.
          obj = StringUtil.GetValue (orderInfo, ReaderMessages.MessageText19);
          if (obj != null) {
            string str3 = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText136);
            if (str3 != null)
              str_data += str3;
            else {
              Session.getLog (LogLevel.INVALID_FORMAT, ReaderMessages.MessageText19 + StringTable.Get (-1170988880) + ReaderMessages.MessageText07);
              return;
            }
          }
          obj = StringUtil.GetValue (orderInfo, ReaderMessages.MessageText18);
          if (obj != null) {
            string str4 = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText261);
            if (str4 != null)
              str_data += str4;
            else {
              Session.getLog (LogLevel.INVALID_FORMAT,
                ReaderMessages.MessageText18 + StringTable.Get (-1170988880) + ReaderMessages.MessageText07);
              return;
            }
          }
        } catch (Exception) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          return;
        }

        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_VAS_GET_DATA, DefaultFlag,
          Channel.PHONE_TO_RDR, TlvCodec2.HexStringToBytes (str_data));
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Sends `FID_SET_MSGENCRYPTION` with one TLV under `LookupText69`. The value is one of two
    /// table entries chosen by the flag. Its length comes from that entry's hex length divided by
    /// 2.
    /// </summary>
    internal void SendEnableFlag (bool encrypt)
    {
      Log ("BBDC.f_setMsgEncryption: -->");
      lock (syncLock) {
        if (!CanSend ()) return;

        string str_data = string.Empty;
        string str2;
        if (encrypt)
          str2 = StringTable.Get (-1170983963);
        else
          str2 = StringTable.Get (-1170988750);

        string TLVContent = str_data + ResourceKeys.LookupText69 +
          TlvCodec2.EncodeLength (str2.Length / 2) + str2;

        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_SET_MSGENCRYPTION, DefaultFlag,
          Channel.PHONE_TO_RDR, TlvCodec2.HexStringToBytes (TLVContent));

        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Sends the same flag TLV as `SendEnableFlag`. It may append a second TLV under
    /// `LookupText127` carrying the caller's hex value.
    /// </summary>
    internal void SendEnableFlagWithValue (bool encrypt, String ksn)
    {
      Log ("BBDC.f_setMsgEncryption: -->");
      lock (syncLock) {
        if (!CanSend ())
          return;
        string str_data = string.Empty;
        string str2;
        if (encrypt)
          str2 = StringTable.Get (-1170983963);
        else
          str2 = StringTable.Get (-1170988750);

        string TLVContent = str_data + ResourceKeys.LookupText69 +
          TlvCodec2.EncodeLength (str2.Length / 2) + str2;

        // The hex check runs before the null/empty test on the next step.
        if (!TlvCodec2.IsValidHex (ksn)) {
          Session.getLog (LogLevel.INVALID_FORMAT, "Template is not in hex format, return.");
          return;
        }

        if (ksn != null && !ksn.Equals (string.Empty)) {
          // A non-empty value must also decode to at least one tag with `DecodeToTagMap`. The
          // value is then sent whole as the payload of `LookupText127`, not split into its tags.
          if (TlvParser.DecodeToTagMap (ksn).Count == 0) {
            Session.getLog (ErrorCode.INVALID_TLV_FORMAT);
            return;
          }

          // When the value is empty, this branch is skipped and only the flag TLV is sent.
          TLVContent += ResourceKeys.LookupText127 +
            TlvCodec2.EncodeLength (ksn.Length / 2) + ksn;
        }

        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_SET_MSGENCRYPTION,
          DefaultFlag, Channel.PHONE_TO_RDR,
          TlvCodec2.HexStringToBytes (TLVContent));

        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Creates a new `FlagRequest` on each call and lets it do the sending. No lock or `CanSend`
    /// check is taken here.
    /// </summary>
    internal void DispatchFlagRequest (bool enable)
    {
      new FlagRequest (Session, this, transport).Send (enable);
    }

    /// <summary>
    /// Sends `FID_VAS_CMD_HCI_CTRLSEARCHCARD` with one TLV under `LookupText127`, the same tag
    /// `SendEnableFlagWithValue` uses for its second value. A null argument is treated as empty.
    /// </summary>
    internal void SendIdentifier (String workingKSN)
    {
      Log ("BBDC.f_enableVASCollectMode: -->");
      lock (syncLock) {
        if (!CanSend ()) return;
        if (workingKSN == null)
          workingKSN = string.Empty;
        // The hex check is skipped for an empty value. That value is still sent, as a zero-length
        // TLV `LookupText127` followed by `EncodeLength(0)`.
        if (!workingKSN.Equals (string.Empty) && !TlvCodec2.IsValidHex (workingKSN))
        {
          Session.getLog (LogLevel.INVALID_FORMAT, "Template is not in hex format, return.");
          return;
        }

        string TLVContent = string.Empty;
        string TLVContent2 = TLVContent +
          ResourceKeys.LookupText127 +
          TlvCodec2.EncodeLength (workingKSN.Length / 2) + workingKSN;

        SendCount = 0;
        CurrentMessage = new CommandMessage (
          CommandCodes.FID_VAS_CMD_HCI_CTRLSEARCHCARD,
          DefaultFlag,
          Channel.PHONE_TO_RDR,
          TlvCodec2.HexStringToBytes (TLVContent2));

        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Queues `FID_VAS_DEBIT` with no payload. Only `CanSend` is checked, not `IsReady`.
    /// </summary>
    internal void SendResetCommand ()
    {
      lock (syncLock) {
        if (!CanSend ()) return;

        SendCount = 0;
        CurrentMessage = new CommandMessage (
          CommandCodes.FID_VAS_DEBIT,
          DefaultFlag,
          Channel.PHONE_TO_RDR,
          (byte[]) null);

        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Sends `FID_VAS_CMD_HCI_CTRLTAGS`. The payload is a fixed table prefix followed directly by
    /// the caller's hex. Null input is treated as empty, so only the prefix is sent.
    /// </summary>
    internal void SendPrefixedValue (String input)
    {
      Log ("BBDC.f_sendCDCVM: -->");
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;
        string TLVContent = input;
        if (TLVContent == null)
          TLVContent = string.Empty;
        if (!TlvCodec2.IsValidHex (TLVContent)) {
          Session.getLog (LogLevel.INVALID_FORMAT, "Template is not in hex format, return.");
          return;
        }

        // No length field is added here. The caller's hex is appended as given after the prefix.
        TLVContent = StringTable.Get (-1170955916) + TLVContent;

        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_VAS_CMD_HCI_CTRLTAGS,
          DefaultFlag,
          Channel.PHONE_TO_RDR,
          TlvCodec2.HexStringToBytes (TLVContent));

        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Sends the caller's hex bytes as the whole message, through the `CommandMessage` constructor
    /// that takes only bytes. This method adds no command code, flag or channel.
    /// </summary>
    internal void SendRawData (String data)
    {
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;
        if (!TlvCodec2.IsValidHex (data)) {
          Session.getLog (LogLevel.INVALID_FORMAT, "Template is not in hex format, return.");
          return;
        }

        SendCount = 0;
        CurrentMessage = new CommandMessage (TlvCodec2.HexStringToBytes (data));

        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Checks the text against a table-held regex, then writes one byte per character and sends the
    /// result as a TLV under `LookupText112` with `FID_SEND_ASCII_DATA`.
    /// </summary>
    internal void SendAsciiBytes (String text)
    {
      Log (StringTable.Get (-1170955879));
      lock (syncLock) {
        if (!CanSend ()) return;
        // On a null or non-matching text, this is the only method in the file that calls `RunSync`
        // before returning.
        if (text == null || !Regex.Match (text, StringTable.Get (-1170955870)).Success) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          RunSync ();
          return;
        }
        MemoryStream stream = new MemoryStream ();
        for (int i = 0; i < text.Length; i++) {
          // `Convert.ToByte(string)` parses each piece as a decimal number, not as a character
          // code. For the text "42", the loop writes the bytes 4 and 2, giving a 2-byte value.
          stream.WriteByte (Convert.ToByte (StringUtil.Substring (text, i, i + 1)));
        }
        string str_data = string.Empty;
        string str2 = TlvCodec2.BytesToHex (stream.ToArray ());
        str_data = str_data + ResourceKeys.LookupText112 + TlvCodec2.EncodeLength (str2.Length / 2) + str2;

        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_SEND_ASCII_DATA,
          DefaultFlag, Channel.PHONE_TO_RDR, TlvCodec2.HexStringToBytes (str_data));
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Encodes the orientation under `LookupText359`. The command code depends on the current
    /// connection state and session mode, and the command is only sent when the PIN pad is
    /// connected.
    /// </summary>
    internal void SendPinOrientation (almelor.PinEntryOrientation orientation)
    {
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;

        String TLVContent = string.Empty;
        String TLVContent1 = string.Empty;
        TLVContent1 = TlvCodec2.EncodeField ((object) orientation, ResourceKeys.LookupText359);
        if (TLVContent1 != null) {
          TLVContent += TLVContent1;
        } else {
          // A null from `EncodeField` means the orientation value could not be encoded, and the
          // logged text asks for landscape or portrait.
          Session.getLog (LogLevel.INVALID_FORMAT,
            "PinEntryOrientation should be landscape or portrait");
          return;
        }

        SendCount = 0;
        // A connected PIN pad in BU_PED mode gets the A80 orientation command.
        if (Session.getConnectionState () == ConnectionState.PINPAD_CONNECTED &&
            AudioHost.getSessionMode () == SessionMode.BU_PED)
        {
          CurrentMessage = new CommandMessage (CommandCodes.FID_PINENTRY_SETUP_PINENTRY_ORIENTATION_A80,
            DefaultFlag, Channel.PHONE_TO_RDR, TlvCodec2.HexStringToBytes (TLVContent));
        }
        else if (Session.getConnectionState () == ConnectionState.PINPAD_CONNECTED &&
                 AudioHost.getSessionMode () == SessionMode.EMV_SRED)
        {
          // A connected PIN pad in EMV_SRED mode gets the same payload under
          // `FID_DISPLAY_PININPUT`.
          CurrentMessage = new CommandMessage (CommandCodes.FID_DISPLAY_PININPUT,
            DefaultFlag, Channel.PHONE_TO_RDR, TlvCodec2.HexStringToBytes (TLVContent));
        }
        else
        {
          // In every other state `SendCount` has already been zeroed, but `CurrentMessage` keeps
          // the previous message and nothing is queued.
          Session.getLog (LogLevel.DEBUG, "command does not apply to this device type");
          return;
        }
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Sends `FID_PINENTRY_VERBOSE` with the PAN and the minimum PIN length. The prompt message is
    /// added only in one case. `maxPinLength` is never encoded. It only decides whether the message
    /// is included.
    /// </summary>
    internal void SendPromptWithBounds (String pan, int minPinLength,
      int maxPinLength, String message)
    {
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;

        string TLVContent2 = string.Empty;
        string TLVContent = string.Empty;
        // The PAN is required. An empty or missing value (as judged by `HasValue`) and a value
        // that fails to encode log different messages.
        if (TlvCodec2.HasValue (pan)) {
          TLVContent = TlvCodec2.EncodeField ((object) pan, ResourceKeys.LookupText388);
          if (TLVContent != null) {
            TLVContent2 += TLVContent;
          } else {
            Session.getLog (LogLevel.INVALID_FORMAT,
              StringTable.Get (-1170954723) + ReaderMessages.MessageText07);
            return;
          }
        } else {
          Session.getLog (LogLevel.INVALID_FORMAT,
            StringTable.Get (-1170954723) + ReaderMessages.MessageText06);
          return;
        }

        // A negative minimum is rejected with the same message as an encoding failure. Zero is
        // accepted.
        if (minPinLength >= 0) {
          TLVContent = TlvCodec2.EncodeField ((object) minPinLength, ResourceKeys.LookupText387);
          if (TLVContent != null) {
            TLVContent2 += TLVContent;
          } else {
            Session.getLog (LogLevel.INVALID_FORMAT,
              StringTable.Get (-1170952403) + ReaderMessages.MessageText07);
            return;
          }
        } else {
          Session.getLog (LogLevel.INVALID_FORMAT,
            StringTable.Get (-1170952403) + ReaderMessages.MessageText07);
          return;
        }

        // The message is included and required only when max is exactly min + 1. With min 4 and
        // max 5 it must be present. With min 4 and max 12 it is ignored, even if given.
        if (minPinLength == maxPinLength - 1) {
          if (TlvCodec2.HasValue (message)) {
            TLVContent = TlvCodec2.EncodeField ((object) message, ResourceKeys.LookupText386);
            if (TLVContent != null) {
              TLVContent2 += TLVContent;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT,
                StringTable.Get (-1170954711) + ReaderMessages.MessageText07);
              return;
            }
          } else {
            Session.getLog (LogLevel.INVALID_FORMAT,
              StringTable.Get (-1170954715) + ReaderMessages.MessageText06);
            return;
          }
        }
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_PINENTRY_VERBOSE,
          DefaultFlag, Channel.PHONE_TO_RDR,
          TlvCodec2.HexStringToBytes (TLVContent2));
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Stores the bytes in `Payload` and starts `SendChunk` at 0. This path takes no lock and does
    /// not zero `SendCount` itself.
    /// </summary>
    internal void StoreDataAndRequest (byte[] pinResult)
    {
      if (!CanSend ()) return;
      if (!IsReady ()) return;
      Payload = pinResult;
      SendChunk (0);
    }

    /// <summary>
    /// Requires exactly 12 characters and turns them into 6 bytes, one per character pair. It sends
    /// them as a TLV under `LookupText78` with `FID_SEND_HEX_BLOCK`.
    /// </summary>
    internal void SendHexBlock (String block)
    {
      Log (StringTable.Get (-1170954703));
      lock (syncLock) {
        if (!CanSend ()) return;
        if (block.Length != 12) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          return;
        }
        byte[] bytes;
        try {
          bytes = new byte[block.Length / 2];
          // The loop visits i = 0, 2, 4, 6, 8, 10 and fills `bytes[0]` to `bytes[5]`.
          for (int i = 0; i < block.Length - 1; i += 2) {
            // `Convert.ToInt32(string)` reads each pair as decimal and the mask keeps the low 8
            // bits. "101112131415" gives the bytes 10 to 15. A pair such as "AB" throws and is
            // logged as INVALID_FORMAT.
            bytes[i / 2] = (byte) (Convert.ToInt32 (StringUtil.Substring (block, i, i + 2)) & 255);
          }
        } catch (Exception) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          return;
        }
        string str_data = string.Empty;
        string str2 = TlvCodec2.BytesToHex (bytes);
        // The byte array is turned back into hex for the TLV, so its length field is always
        // `EncodeLength(6)`.
        str_data = str_data + ResourceKeys.LookupText78 + TlvCodec2.EncodeLength (str2.Length / 2) + str2;

        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_SEND_HEX_BLOCK,
          DefaultFlag, Channel.PHONE_TO_RDR, TlvCodec2.HexStringToBytes (str_data));
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Uses the same two table values and tag `LookupText69` as `SendEnableFlag`, but sends them
    /// with `FID_SET_ENABLED_STATE`.
    /// </summary>
    internal void SendEnabledState (bool enable)
    {
      Log (StringTable.Get (-1170954664));
      lock (syncLock) {
        if (!CanSend ()) return;
        string str_data = string.Empty;
        string str2;
        if (enable)
          str2 = StringTable.Get (-1170983963);
        else
          str2 = StringTable.Get (-1170988750);

        string TLVContent = str_data + ResourceKeys.LookupText69 +
          TlvCodec2.EncodeLength (str2.Length / 2) + str2;

        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_SET_ENABLED_STATE,
          DefaultFlag, Channel.PHONE_TO_RDR,
          TlvCodec2.HexStringToBytes (TLVContent));

        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Returns the result of a new `ConfigValidator` built for this call. No lock or send check
    /// happens here.
    /// </summary>
    internal bool ValidateConfig (Dictionary<String, Object> config)
    {
      return new ConfigValidator (Session, this, transport).Validate (config);
    }

    /// <summary>
    /// Starts an `AudioConfig` session under the given name. It runs without `syncLock`, and it
    /// requires the transport to report CONNECTED and no engine run already in progress.
    /// </summary>
    internal void BeginSession (String name)
    {
      Log (StringTable.Get (-1170954651));
      if (!CanSend ()) return;
      if (transport.getConnectionState () != ConnectionState.CONNECTED) {
        Session.getLog (LogLevel.NOT_CONNECTED, string.Empty);
        return;
      }
      // Refuses with DEVICE_BUSY while `AudioConfig.IsRunning` is true, so two sessions cannot be
      // started back to back.
      if (AudioConfig.IsRunning) {
        Session.getLog (LogLevel.DEVICE_BUSY, string.Empty);
        return;
      }
      AudioConfig.Begin (name);
      // The reader is not asked: the engine reports the session once it has started.
      if (Session.Callbacks != null) Session.Callbacks.onComplete ();
    }

    /// <summary>
    /// Has the same guards as `BeginSession`, then runs `InstanceHolder.Instance.Run` on a
    /// task-pool task. The call returns at once without waiting for it.
    /// </summary>
    internal void StartBackgroundTask ()
    {
      Log (StringTable.Get (-1170954613));
      if (!CanSend ()) return;
      if (transport.getConnectionState () != ConnectionState.CONNECTED) {
        Session.getLog (LogLevel.NOT_CONNECTED, string.Empty);
        return;
      }
      if (AudioConfig.IsRunning) {
        Session.getLog (LogLevel.DEVICE_BUSY, string.Empty);
        return;
      }
      // The `Action` is created on first use and cached in `InstanceHolder.Callback`, so later
      // calls reuse the same delegate.
      Task.Factory.StartNew (InstanceHolder.Callback ?? (InstanceHolder.Callback = new Action (InstanceHolder.Instance.Run)));
    }

    /// <summary>
    /// Hands the dictionary to a new `TransactionRequest2` on each call. This method checks no
    /// state and takes no lock.
    /// </summary>
    internal void ProcessRequest (Dictionary<String, Object> orderInfo)
    {
      Log (StringTable.Get (-1170954605));
      new TransactionRequest2 (Session, this, transport).SendTransactionData (orderInfo);
    }

    /// <summary>
    /// Queues `FID_CANCEL` with no payload once `CanSend` and `IsReady` allow it.
    /// </summary>
    internal void SendCancelCommand ()
    {
      Log (StringTable.Get (-1170954590));
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_CANCEL,
          DefaultFlag, Channel.PHONE_TO_RDR, (byte[]) null);
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Builds a `FID_VAS_SET_MERCHANT_CONFIG` payload: up to three optional top-level fields, then
    /// one grouped TLV per merchant entry. Any field that fails to encode, any missing required
    /// field, and any exception (including a bad cast) logs INVALID_FORMAT and sends nothing.
    /// </summary>
    internal void SendVasConfiguration (
      Dictionary<String, Object> _merchantConfigurations)
    {
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;

        object obj;
        string _merchantConfigurationsInTLV = string.Empty;
        try {
          obj = StringUtil.GetValue (_merchantConfigurations, StringTable.Get (-1170954546));
          if (obj != null) {
            string str1 = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText156);
            if (str1 != null) {
              _merchantConfigurationsInTLV += str1;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }

          List<TlvNode> arrayList = null;
          obj = StringUtil.GetValue (_merchantConfigurations, StringTable.Get (-1170954516));
          if (obj != null) {
            // This field is also decoded back with `TryDecodeTlv`. The terminal-mode check below
            // reads the first node of that decode.
            string str2 = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText248);
            if (str2 != null) {
              _merchantConfigurationsInTLV += str2;
              arrayList = TlvParser.TryDecodeTlv (str2);
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }

          obj = StringUtil.GetValue (_merchantConfigurations, StringTable.Get (-1170989969));
          if (obj != null) {
            string str3 = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText308);
            if (str3 != null)
              _merchantConfigurationsInTLV += str3;
            else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
            try {
              // The cast throws if the value is not a `VASTerminalMode`. If the mode is given
              // without the field above, `arrayList` is still null and `arrayList.Count` throws.
              // Both cases land in the inner catch, so the mode effectively requires that field.
              almelor.VASTerminalMode vasTerminalMode =
                (almelor.VASTerminalMode) obj;
              // If the first decoded node's value, read as hex, equals 0 and the mode is DUAL,
              // SINGLE or PAYMENT, the configuration is rejected.
              if (arrayList.Count > 0 &&
                Convert.ToInt32 (arrayList[0].Value, 16) == 0) {
                if (vasTerminalMode == almelor.VASTerminalMode.DUAL ||
                  vasTerminalMode == almelor.VASTerminalMode.SINGLE ||
                  vasTerminalMode == almelor.VASTerminalMode.PAYMENT) {
                  Session.getLog (LogLevel.INVALID_FORMAT,
                    "First TLV group's sequence number hasn't been 0");
                  return;
                }
              }
            } catch (Exception) {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }

          obj = StringUtil.GetValue (_merchantConfigurations, StringTable.Get (-1170954477));
          if (obj != null) {
            List<VASMerchantConfig> arrayList2 =
              (List<VASMerchantConfig>) obj;
            // At most 200 entries are encoded. Later entries in the list are dropped without any
            // log.
            for (int i = 0; i < arrayList2.Count && i < 200; i++) {
              string str4 = string.Empty;
              string str5 = string.Empty;
              VASMerchantConfig vasMerchantConfig =
                arrayList2[i];
              // Within a group the order is protocol mode, merchant ID, sequence number, then the
              // optional URL and filter.
              str4 = TlvCodec2.EncodeField ((object) vasMerchantConfig.protocolMode,
                ResourceKeys.LookupText312);
              if (str4 != null)
                str5 += str4;
              else {
                Session.getLog (LogLevel.INVALID_FORMAT, StringTable.Get (-1170954438));
                return;
              }
              // SERVER mode requires a non-empty URL. In other modes the URL is optional and is
              // encoded only when given.
              if (vasMerchantConfig.protocolMode == VASProtocolMode.SERVER) {
                if (vasMerchantConfig.url == null ||
                  StringUtil.EqualsText (vasMerchantConfig.url, string.Empty)) {
                  Session.getLog (LogLevel.INVALID_FORMAT, StringTable.Get (-1170954425));
                  return;
                }
              }
              if (vasMerchantConfig.merchantID != null &&
                !StringUtil.AreEqual (vasMerchantConfig.merchantID, string.Empty)) {
                str4 = TlvCodec2.EncodeField ((object) vasMerchantConfig.merchantID,
                  ResourceKeys.LookupText310);
                if (str4 != null)
                  str5 += str4;
                else {
                  Session.getLog (LogLevel.INVALID_FORMAT, StringTable.Get (-1170954391));
                  return;
                }
              } else {
                Session.getLog (LogLevel.INVALID_FORMAT, StringTable.Get (-1170954384));
                return;
              }
              // The sequence number is the 1-based list position, so three entries are numbered 1,
              // 2 and 3, whatever their own contents.
              str4 = TlvCodec2.EncodeField ((object) (i + 1), ResourceKeys.LookupText313);
              if (str4 != null)
                str5 += str4;
              else {
                Session.getLog (LogLevel.INVALID_FORMAT, StringTable.Get (-1170954341));
                return;
              }
              if (vasMerchantConfig.url != null &&
                !StringUtil.AreEqual (vasMerchantConfig.url, string.Empty)) {
                str4 = TlvCodec2.EncodeField ((object) vasMerchantConfig.url, ResourceKeys.LookupText311);
                if (str4 != null)
                  str5 += str4;
                else {
                  Session.getLog (LogLevel.INVALID_FORMAT, StringTable.Get (-1170954321));
                  return;
                }
              }
              if (vasMerchantConfig.filter != null &&
                !StringUtil.AreEqual (vasMerchantConfig.filter, string.Empty)) {
                str4 = TlvCodec2.EncodeField ((object) vasMerchantConfig.filter,
                  ResourceKeys.LookupText309);
                if (str4 != null)
                  str5 += str4;
                else {
                  Session.getLog (LogLevel.INVALID_FORMAT, StringTable.Get (-1170954319));
                  return;
                }
              }
              // Each entry's fields are wrapped in a `LookupText318` TLV whose length is the
              // group's byte count, so the groups follow one another in list order.
              if (!StringUtil.AreEqual (str5, string.Empty))
                _merchantConfigurationsInTLV = _merchantConfigurationsInTLV +
                  ResourceKeys.LookupText318 +
                  TlvCodec2.EncodeLength (str5.Length / 2) + str5;
            }
          }
        } catch (Exception) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          return;
        }

        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_VAS_SET_MERCHANT_CONFIG,
          DefaultFlag, Channel.PHONE_TO_RDR,
          TlvCodec2.HexStringToBytes (_merchantConfigurationsInTLV));

        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Encodes up to four optional dictionary values, in a fixed order, into the
    /// `FID_SEND_CARD_DATA` payload. A value that is present but fails to encode stops the send. If
    /// all are absent, the payload is empty.
    /// </summary>
    internal void SendCardData (Dictionary<String, Object> orderInfo)
    {
      Log (StringTable.Get (-1170954300));
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;
        object obj;
        string TLVContent = string.Empty;
        try {
          obj = StringUtil.GetValue (orderInfo, StringTable.Get (-1170987254));
          if (obj != null) {
            string str2 = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText157);
            if (str2 != null)
              TLVContent += str2;
            else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
          obj = StringUtil.GetValue (orderInfo, StringTable.Get (-1170988262));
          if (obj != null) {
            string str3 = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText37);
            if (str3 != null)
              TLVContent += str3;
            else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
          obj = StringUtil.GetValue (orderInfo, StringTable.Get (-1170977832));
          if (obj != null) {
            string str4 = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText76);
            if (str4 != null)
              TLVContent += str4;
            else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
          obj = StringUtil.GetValue (orderInfo, FieldKeys.ExtraKey);
          if (obj != null) {
            string str5 = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText417);
            if (str5 != null)
              TLVContent += str5;
            else {
              Session.getLog (LogLevel.INVALID_FORMAT,
                FieldKeys.ExtraName + StringTable.Get (-1170988880) + FieldKeys.ExtraKey);
              return;
            }
          }
        } catch (Exception) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          return;
        }
        // SentToBuPedPinPad is recomputed on every call and is true only for a connected PIN pad in BU_PED mode.
        // It is set before the command is queued.
        SentToBuPedPinPad = false;
        if (Session.getConnectionState () == ConnectionState.PINPAD_CONNECTED &&
            AudioHost.getSessionMode () == SessionMode.BU_PED) {
          SentToBuPedPinPad = true;
        }
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_SEND_CARD_DATA,
          DefaultFlag, Channel.PHONE_TO_RDR,
          TlvCodec2.HexStringToBytes (TLVContent));
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Encodes up to two optional settings, under `LookupText98` and `LookupText158`. If neither
    /// key is present, `tlv` stays empty and an empty hex string is what gets converted for
    /// `FID_SEND_TERMINAL_INFO`.
    /// </summary>
    internal void SendTerminalInfo (Dictionary<String, Object> configInfo)
    {
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;
        string tlv = string.Empty;
        try {
          object obj = StringUtil.GetValue (configInfo, StringTable.Get (-1170990502));
          if (obj != null) {
            string str = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText98);
            if (str != null) {
              tlv += str;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
          obj = StringUtil.GetValue (configInfo, StringTable.Get (-1170990481));
          if (obj != null) {
            string str2 = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText158);
            if (str2 != null) {
              tlv += str2;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
        } catch (Exception) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          return;
        }
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_SEND_TERMINAL_INFO,
          DefaultFlag, Channel.PHONE_TO_RDR,
          TlvCodec2.HexStringToBytes (tlv));

        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Encodes one optional setting under `LookupText156`, the same tag `SendVasConfiguration` uses
    /// for its first field. It sends the result with `FID_SEND_KEY_VALUE_OPTION`. If the key is
    /// absent, the payload is empty.
    /// </summary>
    internal void SendKeyValueOption (Dictionary<String, Object> configInfo)
    {
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;
        string tlv = string.Empty;
        try {
          object obj = StringUtil.GetValue (configInfo, StringTable.Get (-1170954262));
          if (obj != null) {
            string str = TlvCodec2.EncodeField (obj, ResourceKeys.LookupText156);
            if (str != null) {
              tlv += str;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
        } catch (Exception) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          return;
        }
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_SEND_KEY_VALUE_OPTION,
          DefaultFlag, Channel.PHONE_TO_RDR,
          TlvCodec2.HexStringToBytes (tlv));

        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Queues `FID_GET_VERSION` with no payload.
    /// </summary>
    internal void SendVersionRequest ()
    {
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_GET_VERSION,
          DefaultFlag, Channel.PHONE_TO_RDR, (byte[]) null);
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Queues `FID_GET_STATUS` with no payload.
    /// </summary>
    internal void SendStatusRequest ()
    {
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_GET_STATUS,
          DefaultFlag, Channel.PHONE_TO_RDR, (byte[]) null);
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Queues `FID_POWER_OFF` with no payload.
    /// </summary>
    internal void SendPowerOff ()
    {
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_POWER_OFF,
          DefaultFlag, Channel.PHONE_TO_RDR, (byte[]) null);
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Queues `FID_CLEAR_DISPLAY` with no payload.
    /// </summary>
    internal void SendDisplayClear ()
    {
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!IsReady ()) return;
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_CLEAR_DISPLAY,
          DefaultFlag, Channel.PHONE_TO_RDR, (byte[]) null);
        transport.enqueue (CurrentMessage);
      }
    }

    /// <summary>
    /// Adds one key record with `FID_EMV_ADD_CAPK`. The record must pass `IsValidKeySet`. Then each
    /// non-null string property is encoded under its own tag. Only `CanSend` is checked here, not
    /// `IsReady`.
    /// </summary>
    internal void SendTransactionRecord (CapkEntry entry)
    {
      lock (syncLock) {
        if (!CanSend ()) return;
        if (!TlvCodec2.IsValidKeySet (entry)) {
          Session.getLog (LogLevel.INVALID_FORMAT, StringTable.Get (-1170954250));
          return;
        }
        string value;
        string tlv = string.Empty;
        try {
          // The properties are encoded in a fixed order: Rid, KeyType, KeyIndex, ExpiryDate,
          // Modulus, Exponent, Checksum. A null property is skipped without error, and one that
          // fails to encode aborts the whole record.
          value = entry.Rid;
          if (value != null) {
            string str = TlvCodec2.EncodeField ((object) value, ResourceKeys.LookupText190);
            if (str != null) {
              tlv += str;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
          value = entry.KeyType;
          if (value != null) {
            string str = TlvCodec2.EncodeField ((object) value, ResourceKeys.LookupText188);
            if (str != null) {
              tlv += str;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
          value = entry.KeyIndex;
          if (value != null) {
            string str = TlvCodec2.EncodeField ((object) value, ResourceKeys.LookupText25);
            if (str != null) {
              tlv += str;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
          value = entry.ExpiryDate;
          if (value != null) {
            string str = TlvCodec2.EncodeField ((object) value, ResourceKeys.LookupText185);
            if (str != null) {
              tlv += str;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
          value = entry.Modulus;
          if (value != null) {
            string str = TlvCodec2.EncodeField ((object) value, ResourceKeys.LookupText189);
            if (str != null) {
              tlv += str;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
          value = entry.Exponent;
          if (value != null) {
            string str = TlvCodec2.EncodeField ((object) value, ResourceKeys.LookupText186);
            if (str != null) {
              tlv += str;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
          value = entry.Checksum;
          if (value != null) {
            string str = TlvCodec2.EncodeField ((object) value, ResourceKeys.LookupText191);
            if (str != null) {
              tlv += str;
            } else {
              Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
              return;
            }
          }
        } catch (Exception) {
          Session.getLog (LogLevel.INVALID_FORMAT, string.Empty);
          return;
        }
        SendCount = 0;
        CurrentMessage = new CommandMessage (CommandCodes.FID_EMV_ADD_CAPK,
          DefaultFlag, Channel.PHONE_TO_RDR,
          TlvCodec2.HexStringToBytes (tlv));
        transport.enqueue (CurrentMessage);
      }
    }
}
