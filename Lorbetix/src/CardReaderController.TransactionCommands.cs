/*
 * Turns caller requests into outgoing device commands. Most methods take syncLock and return
 * silently when CanSend (and, for many, IsReady) fails. They then build a payload as a string of
 * hex digits, convert it with TlvCodec2.HexStringToBytes, and wrap it in a CommandMessage with a
 * command code, DefaultFlag and Channel.Primary; the message is stored in CurrentMessage,
 * SendCount is zeroed and the message goes to transport.Send. Payloads come either from fixed tag
 * lists wrapped in one outer tag with a byte-count length, or from option values encoded into
 * tagged fields by TlvCodec2.EncodeField. Input rejected as invalid goes to Session.ReportError
 * with LogLevel.InvalidInput and the method returns before sending. Some methods also set state
 * shared with the rest of the partial class: Aborted, SkipCheck, Compressed, pendingItems, lockA
 * and the extra fields.
 */
using almelor;
using System;
using System.Collections.Generic;

internal sealed partial class CardReaderController
{
    /// <summary>
    /// Sends StartEmv with its own tag list, sets Aborted to true before the send and SkipCheck to
    /// false after it. StartCardRequest and StartSignedRequest send the same command code with
    /// different lists and different flag values. So Aborted and SkipCheck, not the command code,
    /// record which of these starts was issued last.
    /// </summary>
    internal void StartSaleRequest()
    {
        // Holding the lock across payload building, the CurrentMessage and SendCount writes and
        // the send makes them one step, so two callers cannot interleave and leave CurrentMessage
        // describing a message other than the one last sent.
        lock (this.syncLock)
        {
            // When CanSend fails the call is a silent no-op: nothing is reported, no flag changes
            // and CurrentMessage keeps its previous value.
            if (!this.CanSend())
            {
                return;
            }
            // Both strings hold hex digit text, not bytes; they become bytes only inside the
            // CommandMessage constructor call.
            string payload = string.Empty;
            string tags = string.Empty;
            // Each entry is appended in order, so the order of these lines is the order the items
            // take in the outgoing bytes. Adding or removing an entry needs no other change,
            // because the length below is computed from the finished string.
            tags = tags + ResourceKeys.LookupText51;
            tags = tags + ResourceKeys.LookupText93;
            tags = tags + ResourceKeys.LookupText59;
            tags = tags + ResourceKeys.LookupText57;
            tags = tags + ResourceKeys.LookupText61;
            tags = tags + ResourceKeys.LookupText63;
            tags = tags + ResourceKeys.LookupText174;
            tags = tags + ResourceKeys.LookupText65;
            tags = tags + ResourceKeys.LookupText67;
            tags = tags + ResourceKeys.LookupText79;
            tags = tags + ResourceKeys.LookupText80;
            tags = tags + ResourceKeys.LookupText81;
            tags = tags + ResourceKeys.LookupText119;
            tags = tags + ResourceKeys.LookupText130;
            tags = tags + ResourceKeys.LookupText132;
            tags = tags + ResourceKeys.LookupText53;
            tags = tags + ResourceKeys.LookupText154;
            tags = tags + ResourceKeys.LookupText155;
            tags = tags + ResourceKeys.LookupText110;
            tags = tags + ResourceKeys.LookupText90;
            tags = tags + ResourceKeys.LookupText89;
            tags = tags + ResourceKeys.LookupText231;
            tags = tags + ResourceKeys.LookupText233;
            tags = tags + ResourceKeys.LookupText241;
            tags = tags + ResourceKeys.LookupText242;
            tags = tags + ResourceKeys.LookupText243;
            tags = tags + ResourceKeys.LookupText83;
            tags = tags + ResourceKeys.LookupText259;
            tags = tags + ResourceKeys.LookupText325;
            tags = tags + ResourceKeys.LookupText339;
            tags = tags + ResourceKeys.LookupText340;
            tags = tags + ResourceKeys.LookupText345;
            tags = tags + ResourceKeys.LookupText346;
            tags = tags + ResourceKeys.LookupText398;
            tags = tags + ResourceKeys.LookupText262;
            tags = tags + ResourceKeys.LookupText263;
            tags = tags + ResourceKeys.LookupText322;
            tags = tags + ResourceKeys.LookupText323;
            tags = tags + ResourceKeys.LookupText439;
            tags = tags + ResourceKeys.LookupText441;
            tags = tags + ResourceKeys.LookupText409;
            tags = tags + ResourceKeys.LookupText410;
            tags = tags + ResourceKeys.LookupText394;
            tags = tags + ResourceKeys.LookupText395;
            tags = tags + ResourceKeys.LookupText426;
            // The outer item is LookupText85, then the encoded length, then the whole list. The
            // length counts bytes, two hex characters per byte: a list of 90 characters gives
            // EncodeLength(45). Integer division drops an odd trailing character from the count.
            payload = (payload + ResourceKeys.LookupText85) + TlvCodec2.EncodeLength(StringUtil.SafeLength(tags) / 2) + tags;
            // Every method in this file that builds a new outgoing message zeroes SendCount
            // alongside it, so the counter always refers to the message now held in
            // CurrentMessage.
            SendCount = 0;
            // Set before the send, while SkipCheck is set only after it; both writes happen inside
            // the lock, so no other method of this file sees one flag updated without the other.
            Aborted = true;
            // The built message is kept in CurrentMessage as well as being passed to the
            // transport, so the partial class can still reach it after this method returns.
            CurrentMessage = new CommandMessage(CommandCodes.StartEmv, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
            SkipCheck = false;
        }
    }

    /// <summary>
    /// Sends StartEmv like StartSaleRequest, but with a partly different tag list, and leaves
    /// Aborted false instead of true. SkipCheck ends false as in the sale request.
    /// </summary>
    internal void StartCardRequest()
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            string payload = string.Empty;
            string tags = string.Empty;
            // This list shares most entries with StartSaleRequest but not its order: LookupText83
            // comes after 241 here and after 243 there. The sale list has LookupText398, 439, 441,
            // 409, 410, 394, 395 and 426, which this list lacks. This list instead ends with
            // LookupText370, 372, 374, 376, 366 and 368. Compare the two before editing either.
            tags = tags + ResourceKeys.LookupText51;
            tags = tags + ResourceKeys.LookupText93;
            tags = tags + ResourceKeys.LookupText59;
            tags = tags + ResourceKeys.LookupText57;
            tags = tags + ResourceKeys.LookupText61;
            tags = tags + ResourceKeys.LookupText63;
            tags = tags + ResourceKeys.LookupText174;
            tags = tags + ResourceKeys.LookupText65;
            tags = tags + ResourceKeys.LookupText67;
            tags = tags + ResourceKeys.LookupText79;
            tags = tags + ResourceKeys.LookupText80;
            tags = tags + ResourceKeys.LookupText81;
            tags = tags + ResourceKeys.LookupText119;
            tags = tags + ResourceKeys.LookupText130;
            tags = tags + ResourceKeys.LookupText132;
            tags = tags + ResourceKeys.LookupText53;
            tags = tags + ResourceKeys.LookupText154;
            tags = tags + ResourceKeys.LookupText155;
            tags = tags + ResourceKeys.LookupText110;
            tags = tags + ResourceKeys.LookupText90;
            tags = tags + ResourceKeys.LookupText89;
            tags = tags + ResourceKeys.LookupText231;
            tags = tags + ResourceKeys.LookupText233;
            tags = tags + ResourceKeys.LookupText241;
            tags = tags + ResourceKeys.LookupText83;
            tags = tags + ResourceKeys.LookupText242;
            tags = tags + ResourceKeys.LookupText243;
            tags = tags + ResourceKeys.LookupText259;
            tags = tags + ResourceKeys.LookupText262;
            tags = tags + ResourceKeys.LookupText263;
            tags = tags + ResourceKeys.LookupText322;
            tags = tags + ResourceKeys.LookupText323;
            tags = tags + ResourceKeys.LookupText325;
            tags = tags + ResourceKeys.LookupText339;
            tags = tags + ResourceKeys.LookupText340;
            tags = tags + ResourceKeys.LookupText345;
            tags = tags + ResourceKeys.LookupText346;
            tags = tags + ResourceKeys.LookupText370;
            tags = tags + ResourceKeys.LookupText372;
            tags = tags + ResourceKeys.LookupText374;
            tags = tags + ResourceKeys.LookupText376;
            tags = tags + ResourceKeys.LookupText366;
            tags = tags + ResourceKeys.LookupText368;
            // Same wrapping as in StartSaleRequest: 43 appended entries averaging, say, 4 hex
            // characters would give 172 characters and EncodeLength(86).
            payload = (payload + ResourceKeys.LookupText85) + TlvCodec2.EncodeLength(StringUtil.SafeLength(tags) / 2) + tags;
            SendCount = 0;
            // False here and true in StartSaleRequest; this value is the only per-call state that
            // separates the two requests.
            Aborted = false;
            CurrentMessage = new CommandMessage(CommandCodes.StartEmv, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
            SkipCheck = false;
        }
    }

    /// <summary>
    /// Sends StartEmvMode with a third tag list and copies the argument straight into Aborted.
    /// Unlike the StartEmv methods it leaves SkipCheck untouched, so SkipCheck keeps whatever the
    /// last start request set.
    /// </summary>
    internal void SetModeFlag(bool enabled)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            string payload = string.Empty;
            string tags = string.Empty;
            // This list overlaps the card request list only in LookupText366, 368 and 345; the
            // rest are entries used nowhere else in this file.
            tags = tags + ResourceKeys.LookupText378;
            tags = tags + ResourceKeys.LookupText360;
            tags = tags + ResourceKeys.LookupText361;
            tags = tags + ResourceKeys.LookupText362;
            tags = tags + ResourceKeys.LookupText363;
            tags = tags + ResourceKeys.LookupText364;
            tags = tags + ResourceKeys.LookupText365;
            tags = tags + ResourceKeys.LookupText366;
            tags = tags + ResourceKeys.LookupText368;
            tags = tags + ResourceKeys.LookupText345;
            tags = tags + ResourceKeys.LookupText379;
            tags = tags + ResourceKeys.LookupText443;
            payload = (payload + ResourceKeys.LookupText85) + TlvCodec2.EncodeLength(StringUtil.SafeLength(tags) / 2) + tags;
            SendCount = 0;
            // Aborted takes the caller's value before the send: passing true leaves the same flag
            // state as StartSaleRequest, passing false the same as StartCardRequest.
            Aborted = enabled;
            CurrentMessage = new CommandMessage(CommandCodes.StartEmvMode, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Requires both CanSend and IsReady, then builds its payload from up to three optional entries
    /// of options. Each entry that is present and non-null is encoded under its own tag, while
    /// missing or null entries are simply skipped. A null options dictionary still sends
    /// ConfigRecord, with an empty payload string.
    /// </summary>
    internal void SendConfigRecord(Dictionary<string, object> options)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            // IsReady is checked only after CanSend, and both failures return without a report, so
            // a caller cannot tell a skipped call from a sent one by return value.
            if (!this.IsReady())
            {
                return;
            }
            string field;
            object value;
            string payload = string.Empty;
            field = string.Empty;
            // Worked example: options holding only the second key gives a payload of just the
            // LookupText160 field. Holding all three gives the 156, 160 and 108 fields in that
            // order, whatever order the dictionary enumerates in.
            if (options != null)
            {
                try
                {
                    // The same three keys and tags, in the same order, are used by
                    // SendExtendedConfig and SendExtendedInfo, so a change to one usually has to
                    // be matched in the other two.
                    value = StringUtil.GetValue(options, StringTable.Get(-1170988313));
                    if (value != null)
                    {
                        // A null result from EncodeField is treated as an invalid value: the error
                        // is reported, any fields already encoded are discarded and no message is
                        // sent.
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText156);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            // The report carries an empty text, so the caller learns only that
                            // some option was invalid, not which one.
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                    value = StringUtil.GetValue(options, StringTable.Get(-1170987248));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText160);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                    value = StringUtil.GetValue(options, StringTable.Get(-1170952495));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText108);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception while reading or encoding an option gets the same empty-text
                    // report as a null field, and the partial payload is dropped.
                    Session.ReportError(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }
            // Reached only when every present option encoded, or when options was null.
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ConfigRecord, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Logs before taking the lock, so the entry is written even when CanSend then blocks the send.
    /// Sends SwipeMode with no payload; the only difference from EnableSwipeMode is the Compressed
    /// value stored first.
    /// </summary>
    internal void DisableSwipeMode()
    {
        this.Log(StringTable.Get(-1170952451));
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            // Compressed is written before the send, so anything reading it under the lock after
            // this call sees the new mode whether or not the device has answered.
            Compressed = false;
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.SwipeMode, DefaultFlag, Channel.Primary, null);
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Same SwipeMode command as DisableSwipeMode, with a null payload; only the Compressed value
    /// differs.
    /// </summary>
    internal void EnableSwipeMode()
    {
        this.Log(StringTable.Get(-1170952446));
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            // Set before the send here, whereas SendSwipeCardMode sets Compressed to true only
            // after its send.
            Compressed = true;
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.SwipeMode, DefaultFlag, Channel.Primary, null);
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Encodes the same three optional entries as SendConfigRecord under the same tags. It differs
    /// only in sending ExtendedConfig and in replacing pendingItems with a new empty list just
    /// before the send.
    /// </summary>
    internal void SendExtendedConfig(Dictionary<string, object> options)
    {
        lock (this.syncLock)
        {
            // Both guards return silently, before pendingItems is touched.
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            string field;
            object value;
            string payload = string.Empty;
            field = string.Empty;
            if (options != null)
            {
                try
                {
                    value = StringUtil.GetValue(options, StringTable.Get(-1170988313));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText156);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                    value = StringUtil.GetValue(options, StringTable.Get(-1170987248));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText160);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                    value = StringUtil.GetValue(options, StringTable.Get(-1170952495));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText108);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    Session.ReportError(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }
            // The old list is replaced only after every option encoded. Any early return above
            // leaves the previous pendingItems unchanged, including whatever items it already
            // held.
            pendingItems = new List<string>();
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ExtendedConfig, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Sends caller-supplied hex text as one field under LookupText109 with DisplayText. Only
    /// CanSend guards it; IsReady is not checked.
    /// </summary>
    internal void SendDisplayText(string hex)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            // The text must pass IsValidHex before it is used in the length or converted to bytes;
            // otherwise a specific message from the string table is reported and nothing is sent.
            if (!TlvCodec2.IsValidHex(hex))
            {
                Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170953320));
                return;
            }
            string payload = string.Empty;
            string data = hex;
            // Example: "0A0B0C" has 6 characters, so EncodeLength(3) is placed between
            // LookupText109 and the data. Unlike the tag-list methods, this uses data.Length
            // directly.
            payload = payload + ResourceKeys.LookupText109 + TlvCodec2.EncodeLength(data.Length / 2) + data;
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.DisplayText, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Sends Cancel with no payload. Only CanSend guards it, so a cancel can be issued in states
    /// where IsReady would block most other commands.
    /// </summary>
    internal void SendCancelRequest()
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.Cancel, DefaultFlag, Channel.Primary, null);
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Identical option handling to SendConfigRecord and SendExtendedConfig. It sends ExtendedInfo
    /// and, like SendExtendedConfig, starts pendingItems afresh.
    /// </summary>
    internal void SendExtendedInfo(Dictionary<string, object> options)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            string field;
            object value;
            string payload = string.Empty;
            field = string.Empty;
            if (options != null)
            {
                try
                {
                    value = StringUtil.GetValue(options, StringTable.Get(-1170988313));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText156);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                    value = StringUtil.GetValue(options, StringTable.Get(-1170987248));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText160);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                    value = StringUtil.GetValue(options, StringTable.Get(-1170952495));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText108);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    Session.ReportError(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }
            // As in SendExtendedConfig, pendingItems is reset only on the success path,
            // immediately before the message is built.
            pendingItems = new List<string>();
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ExtendedInfo, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Encodes a non-negative index under LookupText387 and sends IndexCommand. A negative index
    /// and a failed encoding produce the same report text, built from a string table entry followed
    /// by ReaderMessages.MessageText07.
    /// </summary>
    internal void SendIndexCommand(int index)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            string payload = string.Empty;
            string field = string.Empty;
            // Worked cases: index -1 goes to the report below and nothing is sent; index 0 is
            // accepted and encoded like any positive value.
            if (index >= 0)
            {
                field = TlvCodec2.EncodeField(index, ResourceKeys.LookupText387);
                if (field != null)
                {
                    payload = payload + field;
                }
                else
                {
                    Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952403) + ReaderMessages.MessageText07);
                    return;
                }
            }
            else
            {
                Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952403) + ReaderMessages.MessageText07);
                return;
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.IndexCommand, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Sends QueryStatus with no payload; it needs both CanSend and IsReady.
    /// </summary>
    internal void SendQueryStatus()
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.QueryStatus, DefaultFlag, Channel.Primary, null);
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Sends Reset with no payload. Only CanSend guards it, so a reset is not held back by IsReady.
    /// </summary>
    internal void SendResetRequest()
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.Reset, DefaultFlag, Channel.Primary, null);
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Sends CurrencyCode with a fixed value taken from the string table, wrapped under
    /// LookupText428 with its byte length. SendCurrencyCodeTwo differs only in which table entry
    /// supplies the value.
    /// </summary>
    internal void SendCurrencyCodeOne()
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            // The same table entry is read twice, once for the length and once for the data, so
            // the length always matches the data: a 4-character entry gives EncodeLength(2).
            string payload = ResourceKeys.LookupText428 + TlvCodec2.EncodeLength(StringUtil.SafeLength(StringTable.Get(-1170988750)) / 2) + StringTable.Get(-1170988750);
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.CurrencyCode, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Same as SendCurrencyCodeOne except for the string table entry used as the value.
    /// </summary>
    internal void SendCurrencyCodeTwo()
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            // Its entry is also the fixed data that SendSwipeCardMode places under LookupText75.
            string payload = ResourceKeys.LookupText428 + TlvCodec2.EncodeLength(StringUtil.SafeLength(StringTable.Get(-1170983963)) / 2) + StringTable.Get(-1170983963);
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.CurrencyCode, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Chooses ToggleOff for option 0 and ToggleOn for any other value. Both messages are built
    /// from an empty hex string, so the command code alone carries the choice.
    /// </summary>
    internal void SendToggleOption(int option)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            string data = string.Empty;
            SendCount = 0;
            // Worked cases: 0 gives ToggleOff, while 1, 2 and -1 all give ToggleOn.
            if (option == 0)
            {
                CurrentMessage = new CommandMessage(CommandCodes.ToggleOff, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(data));
            }
            else
            {
                CurrentMessage = new CommandMessage(CommandCodes.ToggleOn, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(data));
            }
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Wraps value under LookupText431 with its byte length, then picks one of four command codes.
    /// mode 0 selects the A pair and any other mode the B pair. Within each pair, one exact value
    /// from the string table (a different entry per mode) selects the Alt code. The value itself is
    /// not checked as hex here.
    /// </summary>
    internal void SendAmountValue(int mode, string value)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            // The payload is the same whichever code is chosen. For example, "0100" has 4
            // characters and gives EncodeLength(2).
            string payload = ResourceKeys.LookupText431 + TlvCodec2.EncodeLength(StringUtil.SafeLength(value) / 2) + value;
            SendCount = 0;
            // Trace: mode 0 with the first table value gives AmountValueAltA, and mode 0 with any
            // other value gives AmountValueA. Mode 1 with the second table value gives
            // AmountValueAltB, and mode 1 otherwise gives AmountValueB.
            if (mode == 0)
            {
                if (StringUtil.AreEqual(value, StringTable.Get(-1170952386)))
                {
                    CurrentMessage = new CommandMessage(CommandCodes.AmountValueAltA, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
                }
                else
                {
                    CurrentMessage = new CommandMessage(CommandCodes.AmountValueA, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
                }
            }
            else if (StringUtil.AreEqual(value, StringTable.Get(-1170952375)))
            {
                CurrentMessage = new CommandMessage(CommandCodes.AmountValueAltB, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            }
            else
            {
                CurrentMessage = new CommandMessage(CommandCodes.AmountValueB, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            }
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Builds the same LookupText431 payload as SendAmountValue, but the command depends only on
    /// mode: 0 gives FlaggedValueA and any other value FlaggedValueB.
    /// </summary>
    internal void SendFlaggedValue(int mode, string value)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            string payload = ResourceKeys.LookupText431 + TlvCodec2.EncodeLength(StringUtil.SafeLength(value) / 2) + value;
            SendCount = 0;
            if (mode == 0)
            {
                CurrentMessage = new CommandMessage(CommandCodes.FlaggedValueA, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            }
            else
            {
                CurrentMessage = new CommandMessage(CommandCodes.FlaggedValueB, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            }
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Logs before the lock, then sends DeviceLabel with a short five-entry tag list wrapped under
    /// LookupText85. Only CanSend guards it.
    /// </summary>
    internal void SendDeviceLabel()
    {
        this.Log(StringTable.Get(-1170952384));
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            string payload = string.Empty;
            string tags = string.Empty;
            tags = tags + ResourceKeys.LookupText79;
            tags = tags + ResourceKeys.LookupText80;
            tags = tags + ResourceKeys.LookupText81;
            tags = tags + ResourceKeys.LookupText61;
            tags = tags + ResourceKeys.LookupText119;
            // Uses tags.Length instead of SafeLength; tags starts as an empty string and only
            // grows, so it is never null here.
            payload = (payload + ResourceKeys.LookupText85) + TlvCodec2.EncodeLength(tags.Length / 2) + tags;
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.DeviceLabel, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Sends CheckCard with three fields in fixed order: the transport state name under
    /// LookupText125, fixed table data under LookupText75, and CheckCardMode.SWIPE under
    /// LookupText88. It then sets Compressed to true.
    /// </summary>
    internal void SendSwipeCardMode()
    {
        this.Log(StringTable.Get(-1170952367));
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            string payload = string.Empty;
            // The transport's current state is used as an index into AudioSink.StateNames. This
            // call sits outside the try below, so an exception here leaves the method without the
            // InvalidInput report; the lock statement still releases syncLock.
            string field = TlvCodec2.EncodeField(AudioSink.StateNames[transport.GetState()], ResourceKeys.LookupText125);
            payload = payload + field;
            string data = StringTable.Get(-1170983963);
            // Example: a 4-character table value gives LookupText75, then EncodeLength(2), then
            // the value.
            payload = (payload + ResourceKeys.LookupText75) + TlvCodec2.EncodeLength(data.Length / 2) + data;
            try
            {
                // Only this third field is guarded by the try; a null result or an exception both
                // report with empty text and discard the first two fields.
                field = TlvCodec2.EncodeField(CheckCardMode.SWIPE, ResourceKeys.LookupText88);
                if (field != null)
                {
                    payload = payload + field;
                }
                else
                {
                    Session.ReportError(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }
            catch (Exception)
            {
                Session.ReportError(LogLevel.InvalidInput, string.Empty);
                return;
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.CheckCard, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
            // Set after the send, still inside the lock. If encoding fails, the method returns
            // before this line, so Compressed keeps its old value.
            Compressed = true;
        }
    }

    /// <summary>
    /// Reads four option entries into fields of the class, but only lockA goes into the payload,
    /// encoded as byte[]. extraA, extraB and extraC are stored for other members of the partial
    /// class and do not change this CardPayload message.
    /// </summary>
    internal void SendCardPayload(Dictionary<string, object> options)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            string payload = string.Empty;
            // No try surrounds these reads or the encoding, unlike the option methods above, so
            // exceptions from them leave the method directly instead of producing a report.
            lockA = StringUtil.GetValue(options, StringTable.Get(-1170951332));
            payload = TlvCodec2.EncodeByType(lockA, typeof(byte[]));
            // A null encoding is not treated as an error: the message is sent with an empty
            // payload string instead.
            if (payload == null)
            {
                payload = string.Empty;
            }
            // These fields are overwritten on every call that passes the guards, including with
            // null when the key is absent.
            extraA = StringUtil.GetValue(options, StringTable.Get(-1170951338));
            extraB = StringUtil.GetValue(options, StringTable.Get(-1170951325));
            extraC = StringUtil.GetValue(options, StringTable.Get(-1170951298));
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.CardPayload, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Encodes one optional entry under LookupText217 and sends Import. RunFill uses the same key
    /// and tag, and SendProfile's second branch reads that key as its fourth field. Takes a
    /// string-to-string dictionary, unlike the object-valued option methods.
    /// </summary>
    internal void RunImport(Dictionary<string, string> options)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            string payload = string.Empty;
            // A null options dictionary sends Import with an empty payload string; a missing key
            // does the same.
            if (options != null)
            {
                try
                {
                    object value = StringUtil.GetValue(options, StringTable.Get(-1170988194));
                    if (value != null)
                    {
                        string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText217);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    Session.ReportError(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.Import, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Same key, tag, guards and error handling as RunImport; only the Fill command code differs.
    /// </summary>
    internal void RunFill(Dictionary<string, string> options)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            string payload = string.Empty;
            if (options != null)
            {
                try
                {
                    object value = StringUtil.GetValue(options, StringTable.Get(-1170988194));
                    if (value != null)
                    {
                        string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText217);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    Session.ReportError(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.Fill, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Same shape as RunImport, but reads a different key and encodes it under LookupText226 for
    /// the Bind command.
    /// </summary>
    internal void RunBind(Dictionary<string, string> options)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            string payload = string.Empty;
            if (options != null)
            {
                try
                {
                    object value = StringUtil.GetValue(options, StringTable.Get(-1170949411));
                    if (value != null)
                    {
                        string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText226);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    Session.ReportError(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.Bind, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Sends Ack with no payload, guarded by both CanSend and IsReady.
    /// </summary>
    internal void SendAckRequest()
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.Ack, DefaultFlag, Channel.Primary, null);
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Logs before the lock, then chooses between two commands. The ProfileKeys branch runs only
    /// when options contains all three of its keys. Otherwise the Profile branch reads four other
    /// keys, so the first three keys are ignored whenever any one of them is missing.
    /// </summary>
    internal void SendProfile(Dictionary<string, string> options)
    {
        this.Log(StringTable.Get(-1170952322));
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            string field;
            string payload = string.Empty;
            object value;
            // Worked case: options with the first two keys but not the third fails this test. The
            // method then sends Profile built from the four other keys, leaving the two present
            // keys unencoded.
            if (options != null && options.ContainsKey(StringTable.Get(-1170952599)) && (options.ContainsKey(StringTable.Get(-1170952295)) && options.ContainsKey(StringTable.Get(-1170952299))))
            {
                if (options != null)
                {
                    try
                    {
                        // ContainsKey proved the key exists, but its value may still be null; a
                        // null value is skipped and ProfileKeys is still sent without that field.
                        value = StringUtil.GetValue(options, StringTable.Get(-1170952599));
                        if (value != null)
                        {
                            field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText270);
                            if (field != null)
                            {
                                payload = payload + field;
                            }
                            else
                            {
                                Session.ReportError(LogLevel.InvalidInput, string.Empty);
                                return;
                            }
                        }
                        value = StringUtil.GetValue(options, StringTable.Get(-1170952295));
                        if (value != null)
                        {
                            field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText271);
                            if (field != null)
                            {
                                payload = payload + field;
                            }
                            else
                            {
                                Session.ReportError(LogLevel.InvalidInput, string.Empty);
                                return;
                            }
                        }
                        value = StringUtil.GetValue(options, StringTable.Get(-1170952299));
                        if (value != null)
                        {
                            field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText272);
                            if (field != null)
                            {
                                payload = payload + field;
                            }
                            else
                            {
                                Session.ReportError(LogLevel.InvalidInput, string.Empty);
                                return;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
                SendCount = 0;
                CurrentMessage = new CommandMessage(CommandCodes.ProfileKeys, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
                transport.Send(CurrentMessage);
                // This return keeps the ProfileKeys branch from falling through into the Profile
                // encoding below.
                return;
            }
            if (options != null)
            {
                try
                {
                    // These four entries are encoded in the order LookupText196, 195, 197, 217, so
                    // the tag order differs from the key order in the table.
                    value = StringUtil.GetValue(options, StringTable.Get(-1170988225));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText196);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                    value = StringUtil.GetValue(options, StringTable.Get(-1170988241));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText195);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                    value = StringUtil.GetValue(options, StringTable.Get(-1170988210));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText197);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                    value = StringUtil.GetValue(options, StringTable.Get(-1170988194));
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText217);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, string.Empty);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    Session.ReportError(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }
            // Reached with an empty payload string when options is null or none of the four keys
            // holds a value.
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.Profile, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Sends EndSession with no payload, guarded by both CanSend and IsReady.
    /// </summary>
    internal void SendEndSession()
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.EndSession, DefaultFlag, Channel.Primary, null);
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Sends caller-supplied hex directly through transport.SendHex instead of wrapping it in a
    /// CommandMessage. The log entry, including the raw text, is written before the lock and any
    /// check, so rejected input is logged too.
    /// </summary>
    internal void SendReferenceNumber(string hex)
    {
        this.Log(StringTable.Get(-1170952273) + hex);
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            // Three checks run in order, each with its own message: null first, then empty, then
            // invalid hex. So a null argument never reaches IsValidHex.
            if (hex == null)
            {
                Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952256));
                return;
            }
            if (hex.Equals(string.Empty, StringComparison.OrdinalIgnoreCase))
            {
                Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952211));
                return;
            }
            if (!TlvCodec2.IsValidHex(hex))
            {
                Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170953320));
                return;
            }
            SendCount = 0;
            // Clearing CurrentMessage means no CommandMessage is kept for this send; code that
            // reads CurrentMessage afterwards finds null instead of the previous command.
            CurrentMessage = null;
            transport.SendHex(hex);
        }
    }

    /// <summary>
    /// Sends StartEmv with a shorter tag list than the other start requests. Afterwards it sets
    /// SkipCheck to true and Aborted to false; it is the only method here that leaves SkipCheck
    /// true.
    /// </summary>
    internal void StartSignedRequest()
    {
        this.Log(StringTable.Get(-1170953207));
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            string payload = string.Empty;
            string tags = string.Empty;
            tags = tags + ResourceKeys.LookupText51;
            tags = tags + ResourceKeys.LookupText93;
            tags = tags + ResourceKeys.LookupText59;
            tags = tags + ResourceKeys.LookupText61;
            tags = tags + ResourceKeys.LookupText63;
            tags = tags + ResourceKeys.LookupText65;
            tags = tags + ResourceKeys.LookupText67;
            tags = tags + ResourceKeys.LookupText79;
            tags = tags + ResourceKeys.LookupText80;
            tags = tags + ResourceKeys.LookupText81;
            tags = tags + ResourceKeys.LookupText119;
            tags = tags + ResourceKeys.LookupText130;
            tags = tags + ResourceKeys.LookupText132;
            tags = tags + ResourceKeys.LookupText90;
            tags = tags + ResourceKeys.LookupText89;
            // Uses tags.Length, which is safe from null because tags is built from an empty
            // string; e.g. 60 characters gives EncodeLength(30).
            payload = (payload + ResourceKeys.LookupText85) + TlvCodec2.EncodeLength(tags.Length / 2) + tags;
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.StartEmv, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
            // Both flags are written after the send but before the lock is released.
            SkipCheck = true;
            Aborted = false;
        }
    }

    /// <summary>
    /// Encodes up to ten optional entries in a fixed order. The first entry may be any value
    /// EncodeField accepts. Every later entry must be a string of valid hex, and each has its own
    /// rejection message. The first failing entry ends the call and nothing is sent.
    /// </summary>
    internal void SendTransactionDetails(Dictionary<string, object> options)
    {
        this.Log(StringTable.Get(-1170953188));
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            if (!this.IsReady())
            {
                return;
            }
            object value;
            string payload = string.Empty;
            // One try covers every field, so an exception anywhere discards all fields encoded so
            // far and gets the empty-text report.
            try
            {
                // This first entry gets no hex or type check before encoding; only a null result
                // from EncodeField rejects it.
                value = StringUtil.GetValue(options, StringTable.Get(-1170989896));
                if (value != null)
                {
                    string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText246);
                    if (field != null)
                    {
                        payload = payload + field;
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
                value = StringUtil.GetValue(options, StringTable.Get(-1170953180));
                if (value != null)
                {
                    // A non-string value is rejected with the same message as invalid hex. For
                    // example, an int 12 and the string "0G" both produce this field's report.
                    if (value is string)
                    {
                        if (!TlvCodec2.IsValidHex((string)value))
                        {
                            Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170953142));
                            return;
                        }
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170953142));
                        return;
                    }
                    // Encoding still runs after the hex check, and a null result here gets the
                    // generic empty-text report rather than the field's own message.
                    string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText247);
                    if (field != null)
                    {
                        payload = payload + field;
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
                // Same check-then-encode pattern as the previous entry, with its own message and
                // tag LookupText250; the remaining single-key entries follow it with tags 251 to
                // 255.
                value = StringUtil.GetValue(options, StringTable.Get(-1170953113));
                if (value != null)
                {
                    if (value is string)
                    {
                        if (!TlvCodec2.IsValidHex((string)value))
                        {
                            Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170953077));
                            return;
                        }
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170953077));
                        return;
                    }
                    string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText250);
                    if (field != null)
                    {
                        payload = payload + field;
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
                value = StringUtil.GetValue(options, StringTable.Get(-1170953054));
                if (value != null)
                {
                    if (value is string)
                    {
                        if (!TlvCodec2.IsValidHex((string)value))
                        {
                            Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170953012));
                            return;
                        }
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170953012));
                        return;
                    }
                    string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText251);
                    if (field != null)
                    {
                        payload = payload + field;
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
                value = StringUtil.GetValue(options, StringTable.Get(-1170952963));
                if (value != null)
                {
                    if (value is string)
                    {
                        if (!TlvCodec2.IsValidHex((string)value))
                        {
                            Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952935));
                            return;
                        }
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952935));
                        return;
                    }
                    string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText252);
                    if (field != null)
                    {
                        payload = payload + field;
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
                value = StringUtil.GetValue(options, StringTable.Get(-1170952888));
                if (value != null)
                {
                    if (value is string)
                    {
                        if (!TlvCodec2.IsValidHex((string)value))
                        {
                            Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952875));
                            return;
                        }
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952875));
                        return;
                    }
                    string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText253);
                    if (field != null)
                    {
                        payload = payload + field;
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
                value = StringUtil.GetValue(options, StringTable.Get(-1170952827));
                if (value != null)
                {
                    if (value is string)
                    {
                        if (!TlvCodec2.IsValidHex((string)value))
                        {
                            Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952786));
                            return;
                        }
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952786));
                        return;
                    }
                    string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText254);
                    if (field != null)
                    {
                        payload = payload + field;
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
                value = StringUtil.GetValue(options, StringTable.Get(-1170952738));
                if (value != null)
                {
                    if (value is string)
                    {
                        if (!TlvCodec2.IsValidHex((string)value))
                        {
                            Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952720));
                            return;
                        }
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170952720));
                        return;
                    }
                    string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText255);
                    if (field != null)
                    {
                        payload = payload + field;
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
                // The primary key is read first and the second key only if that yields null. When
                // both are present, the second is ignored.
                value = StringUtil.GetValue(options, StringTable.Get(-1170955719));
                if (value == null)
                {
                    value = StringUtil.GetValue(options, StringTable.Get(-1170955710));
                }
                if (value != null)
                {
                    if (value is string)
                    {
                        if (!TlvCodec2.IsValidHex((string)value))
                        {
                            Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170955676));
                            return;
                        }
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170955676));
                        return;
                    }
                    string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText256);
                    if (field != null)
                    {
                        payload = payload + field;
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
                // Same fallback rule as the previous entry: the second key is consulted only when
                // the first gives null; the result is encoded under LookupText257.
                value = StringUtil.GetValue(options, StringTable.Get(-1170955628));
                if (value == null)
                {
                    value = StringUtil.GetValue(options, StringTable.Get(-1170955588));
                }
                if (value != null)
                {
                    if (value is string)
                    {
                        if (!TlvCodec2.IsValidHex((string)value))
                        {
                            Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170955555));
                            return;
                        }
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170955555));
                        return;
                    }
                    string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText257);
                    if (field != null)
                    {
                        payload = payload + field;
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
                // Last entry, with the same fallback rule, encoded under LookupText258; its field
                // is always the final one in the payload.
                value = StringUtil.GetValue(options, StringTable.Get(-1170955512));
                if (value == null)
                {
                    value = StringUtil.GetValue(options, StringTable.Get(-1170955500));
                }
                if (value != null)
                {
                    if (value is string)
                    {
                        if (!TlvCodec2.IsValidHex((string)value))
                        {
                            Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170955447));
                            return;
                        }
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, StringTable.Get(-1170955447));
                        return;
                    }
                    string field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText258);
                    if (field != null)
                    {
                        payload = payload + field;
                    }
                    else
                    {
                        Session.ReportError(LogLevel.InvalidInput, string.Empty);
                        return;
                    }
                }
            }
            catch (Exception)
            {
                Session.ReportError(LogLevel.InvalidInput, string.Empty);
                return;
            }
            // Reached only when every present entry passed its checks; absent entries leave no
            // trace in the payload.
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.TransactionDetails, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Logs before the lock, then sends ClearMessage with no payload; only CanSend guards it.
    /// </summary>
    internal void SendClearRequest()
    {
        this.Log(StringTable.Get(-1170955400));
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ClearMessage, DefaultFlag, Channel.Primary, null);
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Sends the same ClearMessage code as SendClearRequest, but with an optional text field taken
    /// from the options key ReaderMessages.MessageText18 and encoded under LookupText261. Null
    /// options or a missing key sends an empty payload string.
    /// </summary>
    internal void SendMessageText(Dictionary<string, object> options)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            string payload = string.Empty;
            string field = string.Empty;
            if (options != null)
            {
                try
                {
                    object value = StringUtil.GetValue(options, ReaderMessages.MessageText18);
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText261);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            // Unlike most reports in this file, this one names the option: the key
                            // text, a table separator and ReaderMessages.MessageText07.
                            Session.ReportError(LogLevel.InvalidInput, ReaderMessages.MessageText18 + StringTable.Get(-1170988880) + ReaderMessages.MessageText07);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    Session.ReportError(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.ClearMessage, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Logs before the lock, then sends PollMessage with no payload; only CanSend guards it.
    /// </summary>
    internal void SendPollRequest()
    {
        this.Log(StringTable.Get(-1170955380));
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.PollMessage, DefaultFlag, Channel.Primary, null);
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Same as SendMessageText, with the same key, tag and error text, but sends PollMessage; it
    /// pairs with SendPollRequest as SendMessageText pairs with SendClearRequest.
    /// </summary>
    internal void SendMessageTextAlt(Dictionary<string, object> options)
    {
        lock (this.syncLock)
        {
            if (!this.CanSend())
            {
                return;
            }
            string payload = string.Empty;
            string field = string.Empty;
            if (options != null)
            {
                try
                {
                    object value = StringUtil.GetValue(options, ReaderMessages.MessageText18);
                    if (value != null)
                    {
                        field = TlvCodec2.EncodeField(value, ResourceKeys.LookupText261);
                        if (field != null)
                        {
                            payload = payload + field;
                        }
                        else
                        {
                            Session.ReportError(LogLevel.InvalidInput, ReaderMessages.MessageText18 + StringTable.Get(-1170988880) + ReaderMessages.MessageText07);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    Session.ReportError(LogLevel.InvalidInput, string.Empty);
                    return;
                }
            }
            SendCount = 0;
            CurrentMessage = new CommandMessage(CommandCodes.PollMessage, DefaultFlag, Channel.Primary, TlvCodec2.HexStringToBytes(payload));
            transport.Send(CurrentMessage);
        }
    }

    /// <summary>
    /// Sends no command. It takes no lock and skips CanSend, checking the transport directly
    /// instead. A null transport reports NotStarted and a transport not in
    /// ConnectionState.Connected reports NotConnected; otherwise AudioConfig.SetDisplayReady(true)
    /// is called.
    /// </summary>
    internal void ShowReadyScreen()
    {
        this.Log(StringTable.Get(-1170955375));
        // The null check comes first so that GetState is never called on a missing transport.
        if (transport == null)
        {
            Session.ReportError(LogLevel.NotStarted, string.Empty);
        }
        else if (transport.GetState() != ConnectionState.Connected)
        {
            Session.ReportError(LogLevel.NotConnected, string.Empty);
        }
        else
        {
            AudioConfig.SetDisplayReady(true);
        }
    }
}
