/*
 * Builds one reader command as a hex string from a dictionary of optional settings and hands it to
 * MessageBus. SendTransactionData holds ReaderLock.syncLock and checks ReaderLock.CanSend() before
 * doing anything. It then appends, in a fixed order, a mandatory first field, the optional fields,
 * an amount block (built fresh or taken from CardReaderController.currentOperation), and then up
 * to three tip, percentage-tip or cashback slots chosen by the amount input type. TlvCodec2 does
 * the encoding under one ResourceKeys entry per field. A refused value or an exception logs
 * through ErrorLogger and returns without sending. Only a completed payload resets
 * CardReaderController's static flags, becomes a CommandMessage and is written.
 */
using almelor;
using System;
using System.Collections.Generic;

/// <summary>
/// Builds one reader command from the caller's settings and queues it. Every setting is optional;
/// each one present is encoded and appended in a fixed order, so the order of the blocks below is
/// the order of the fields in the payload.
/// </summary>
internal sealed class TransactionRequest2 : CommandBase
{
    /// <summary>
    /// All three collaborators go straight to CommandBase, and the class declares no fields of its
    /// own. Every value the command needs arrives through the dictionary passed to
    /// SendTransactionData.
    /// </summary>
    internal TransactionRequest2(AudioHost audioHost, CardReaderController controller, AudioSink audioSink)
        : base(audioHost, controller, audioSink)
    {
    }

    /// <summary>
    /// Param is read and, for the tip and cashback array keys, rewritten: the per-slot entries are
    /// removed and set again from the array, so the caller's dictionary differs after the call. A
    /// missing key is skipped, not reported. A present value that fails to encode logs an error and
    /// returns before anything is sent, so only a fully encoded payload is ever queued.
    /// </summary>
    internal void SendTransactionData(Dictionary<string, object> Param)
    {
        // Holds the shared reader lock for the whole build and send, so the static state on
        // CardReaderController changed at the end cannot interleave with another command.
        lock (ReaderLock.syncLock)
        {
            // Nothing is built or sent unless ReaderLock.CanSend() returns true. When it returns false
            // the method returns quietly and logs nothing.
            if (ReaderLock.CanSend())
            {
                // str1 holds only the latest single encoding and each block overwrites it. It is
                // appended to str2 only after a null check, except for the first field.
                string str1;
                // obj is reused for one lookup after another, so at any point it holds only the
                // value of the block currently being built.
                object obj;
                // The first field's encoding is not checked, unlike the optional fields. If
                // EncodeField returns null there, C# concatenation treats it as empty and the
                // payload starts with the next field. It is also encoded before the try, so an
                // exception from AudioSink.BufferSizes, GetChannelIndex or the encoder goes to the
                // caller, with the lock released on the way out.
                string str2 = string.Empty;
                // The first field is always written and comes before every optional setting. Its
                // value comes from AudioSink.BufferSizes at the index given by MessageBus.GetChannelIndex(), not from
                // Param.
                str1 = TlvCodec2.EncodeField(AudioSink.BufferSizes[MessageBus.GetChannelIndex()], ResourceKeys.LookupText125);
                // str2 is the running payload, held as a hex string and turned into bytes only at
                // the end.
                str2 = str2 + str1;
                // Any exception from a lookup, an encoder or a cast below is caught as a generic
                // error and nothing is sent.
                try
                {
                    // Each block below follows the same pattern: look up one key, skip it if it is
                    // null, encode it under its own resource key, and on a null encoding log that
                    // field's message and stop.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170987334));
                    // A null from the lookup leaves this field out entirely. No placeholder is
                    // written, so the payload has one field fewer, and the next field follows
                    // directly after whatever was appended last.
                    if (obj != null)
                    {
                        // str1 is tested after encoding, not obj before it, because EncodeField
                        // can refuse a value that is present. A refusal that does not throw shows
                        // up only as a null result.
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText105);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977609));
                            // This return is inside both the try and the lock. It skips the flag
                            // reset and the send at the end, and the lock statement still releases
                            // ReaderLock.syncLock as the method leaves.
                            return;
                        }
                    }

                    // The lookup key comes from StringTable.fns and the encoding key from
                    // ResourceKeys. The two are independent, so the name the caller uses and the
                    // key written into the payload can change separately.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170988276));
                    if (obj != null)
                    {
                        // If the previous optional key was absent and this one encodes, the
                        // payload so far is the first field followed directly by this one.
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.dpi);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            // Each block logs its own failure message, so the log text is the only
                            // sign of which field was refused. No field name or value is added to
                            // it.
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977572));
                            return;
                        }
                    }

                    // Like every simple block here, this one reads only Param and constant keys.
                    // No block depends on a value set by an earlier one, so reordering them
                    // changes only the byte layout.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170988262));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText37);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977566));
                            // str2 is a local, so this early return discards everything appended
                            // so far. No partial payload is kept or reused by a later call.
                            return;
                        }
                    }

                    // As with every EncodeField block, obj is not type-checked before encoding.
                    // Whether its type is accepted is decided inside TlvCodec2.EncodeField, either
                    // by a null result or by a throw that the catch reports.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170987292));
                    if (obj != null)
                    {
                        // The key for this field is ResourceKeys.LookupText227. The caller's key
                        // and this resource key are looked up from different tables.
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText227);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977521));
                            // The same return pattern applies: the build stops, and nothing queued
                            // or stored on CardReaderController changes.
                            return;
                        }
                    }

                    // From this block to the one with LookupText163, each field is optional on its
                    // own. Any subset may be present, and the payload carries only those, in block
                    // order.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170988333));
                    if (obj != null)
                    {
                        // The encoding is appended right after the field above it only when both
                        // are present. Absent fields leave no gap marker between their neighbours.
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText88);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977491));
                            return;
                        }
                    }

                    // This block, like its neighbours, treats a null from StringUtil.Get as "not
                    // supplied". No caller value can force an explicit empty field into the
                    // payload through it.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170988313));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText156);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977463));
                            return;
                        }
                    }

                    // The key for this block and the next four are LookupText157, 160, 161, 162
                    // and 163, appended in that order whenever their values are present.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170987254));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText157);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977450));
                            return;
                        }
                    }

                    // A refusal here discards the fields already appended by the earlier blocks,
                    // as in every block.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170987248));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText160);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977420));
                            return;
                        }
                    }

                    // The same lookup, encode and append steps repeat here. Only the caller key,
                    // the resource key and the failure message differ from the blocks around it.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170987215));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText161);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170976884));
                            return;
                        }
                    }

                    // If only this value and the first field are present, the payload is the first
                    // field followed by this encoding, then whatever the later blocks add.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170987194));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText162);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977363));
                            return;
                        }
                    }

                    // This is the last of the string-table keyed blocks before the MessageText63
                    // field and the amount block.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170987165));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText163);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977330));
                            // Returning here skips the amount block entirely, so a saved block in
                            // CardReaderController.currentOperation stays in place for a later
                            // call.
                            return;
                        }
                    }

                    // This block both looks up the key and builds its failure message from
                    // ReaderMessages.MessageText63, so changing that text changes the key and the
                    // message together.
                    obj = StringUtil.Get(Param, ReaderMessages.MessageText63);
                    // Here ReaderMessages.MessageText63 serves as the dictionary key itself,
                    // rather than a string-table entry.
                    if (obj != null)
                    {
                        // The field is encoded under ResourceKeys.LookupText299 and sits just
                        // before the amount block in the payload.
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText299);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            // The failure text is put together from MessageText07, a shared
                            // string-table entry and MessageText63. The same three-part pattern
                            // appears later for the FieldKeys and array-key messages.
                            ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + ReaderMessages.MessageText63);
                            return;
                        }
                    }

                    // These two values decide whether a fresh amount block is built. If neither is
                    // present, a block saved earlier in CardReaderController.currentOperation is
                    // used instead.
                    object obj2 = StringUtil.Get(Param, StringTable.fns(-1170985486));
                    // Either value on its own is enough to build a fresh block. The missing one is
                    // passed to BuildTransactionData as null, and that method decides what the
                    // null means.
                    object obj3 = StringUtil.Get(Param, StringTable.fns(-1170988543));
                    object obj4;
                    object obj5;
                    // str3 is used only for the amount input type encoding, and str4 only for
                    // choosing the key under which obj4 is encoded.
                    string str3;
                    string str4;
                    // When both values are absent and no block was saved earlier, no amount block
                    // is written. The payload moves on to the LookupText78 field.
                    if (obj2 != null || obj3 != null)
                    {
                        // The three extra settings are looked up only when a fresh block is built.
                        // Present or not, they are passed through unchanged to
                        // BuildTransactionData.
                        object obj6 = StringUtil.Get(Param, StringTable.fns(-1170988524));
                        object obj7 = StringUtil.Get(Param, StringTable.fns(-1170985596));
                        object obj8 = StringUtil.Get(Param, StringTable.fns(-1170987957));
                        // A new one-element array is made for each call, so a code left over from
                        // an earlier build cannot be read here.
                        int[] numArray = new int[1];
                        // BuildTransactionData reports why it failed through numArray[0]. The
                        // one-element array acts as an out parameter and starts at 0.
                        str1 = TlvCodec2.BuildTransactionData(obj2, obj3, obj6, obj7, numArray, obj8);
                        // Code 1 is the only failure logged at Critical level. Codes 2 to 7 are
                        // logged as Error, each with its own message.
                        if (str1 == null && numArray[0] == 1)
                        {
                            ErrorLogger.Log(LogLevel.Critical, StringTable.fns(-1170977741));
                            // Returning here, as with every code below, leaves
                            // CardReaderController.currentOperation as it was. A saved block
                            // survives a failed fresh build.
                            return;
                        }

                        // Each code check also tests str1 == null. A non-null result is therefore
                        // appended even if the builder left a nonzero code in numArray[0]. For
                        // example, str1 set with code 3 skips every branch and reaches the append.
                        if (str1 == null && numArray[0] == 2)
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170976851));
                            return;
                        }

                        // Codes 2 to 7 each log their own string-table message. The code itself is
                        // not written to the log, only the message it selects.
                        if (str1 == null && numArray[0] == 3)
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977698));
                            return;
                        }

                        if (str1 == null && numArray[0] == 4)
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170976821));
                            return;
                        }

                        if (str1 == null && numArray[0] == 5)
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170976792));
                            // The order of these checks does not matter, because each one compares
                            // numArray[0] with a different value. At most one of them can match.
                            return;
                        }

                        if (str1 == null && numArray[0] == 6)
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977791));
                            return;
                        }

                        if (str1 == null && numArray[0] == 7)
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977679));
                            // Code 7 is the highest code given its own message. A code of 8 or
                            // above falls to the empty-message check below.
                            return;
                        }

                        // A null result with any other code, including 0 when the builder set no
                        // code, still stops the build, with an empty message.
                        if (str1 == null)
                        {
                            ErrorLogger.Log(LogLevel.Error, string.Empty);
                            return;
                        }

                        // A fresh block is appended at the same position a saved block would take.
                        // Either way, the amount data lands between the LookupText299 field and
                        // the LookupText78 field.
                        str2 = str2 + str1;
                        // The saved block is cleared once fresh amounts are encoded, so a stale
                        // block is never sent with a later request.
                        CardReaderController.currentOperation = string.Empty;
                    }
                    else if (CardReaderController.currentOperation != null && !CardReaderController.currentOperation.Equals(string.Empty))
                    {
                        // The saved block is already hex text, so it is appended as is, without
                        // encoding. The next line clears it before the remaining fields are
                        // encoded, so a later failure in this same call still uses up the saved
                        // block.
                        str2 = str2 + CardReaderController.currentOperation;
                        CardReaderController.currentOperation = string.Empty;
                    }

                    // This field comes right after the amount block. If no amount block was
                    // written, it follows the LookupText299 field.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170987123));
                    if (obj != null)
                    {
                        // The value is encoded under ResourceKeys.LookupText78 and checked for
                        // null like the simple blocks.
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText78);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170977312));
                            return;
                        }
                    }

                    // obj4 is encoded under one of two resource keys, chosen from the reader's
                    // current state and not from the caller.
                    obj4 = StringUtil.Get(Param, StringTable.fns(-1170985528));
                    // Only the key depends on the device model. The same obj4 value is encoded
                    // whichever key is chosen.
                    if (obj4 != null)
                    {
                        // LookupText404 is the default key. It stays in place unless the model
                        // test below switches it.
                        str4 = ResourceKeys.LookupText404;
                        // The alternate key LookupText120 is used when GetModel() equals string.Empty,
                        // or when its value decoded from hex to UTF-8 matches MessageText20 or
                        // MessageText21. Otherwise LookupText404 stays. GetModel() is called again for
                        // each test.
                        if (StringUtil.SameText(ErrorLogger.Settings.GetDevice().GetModel(), string.Empty) || StringUtil.IsEqual(TlvCodec2.HexToUtf8String(ErrorLogger.Settings.GetDevice().GetModel()), ReaderMessages.MessageText20) || StringUtil.IsEqual(TlvCodec2.HexToUtf8String(ErrorLogger.Settings.GetDevice().GetModel()), ReaderMessages.MessageText21))
                        {
                            // For example, if GetModel() returns an empty string, the first test
                            // matches and obj4 is written under LookupText120.
                            str4 = ResourceKeys.LookupText120;
                        }

                        // The failure message is the same for either key, so the log does not show
                        // which key was tried.
                        str1 = TlvCodec2.EncodeField(obj4, str4);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170985517));
                            return;
                        }
                    }

                    // obj5 is declared next to obj4 outside the branches but is used only in this
                    // block, just like obj.
                    obj5 = StringUtil.Get(Param, StringTable.fns(-1170987106));
                    if (obj5 != null)
                    {
                        // The value is encoded under ResourceKeys.LookupText107 and appended after
                        // the obj4 field whenever both are present.
                        str1 = TlvCodec2.EncodeField(obj5, ResourceKeys.LookupText107);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170980339));
                            return;
                        }
                    }

                    // The next three blocks write LookupText192, 193 and 194 in that order. Each
                    // can be present or absent on its own.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170980307));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText192);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170980298));
                            return;
                        }
                    }

                    // The block's failure message is its own string-table entry, like the ones
                    // before it.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170980245));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText193);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170980240));
                            return;
                        }
                    }

                    // This is the last of the three blocks in this run.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170980207));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText194);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170980165));
                            return;
                        }
                    }

                    // The resource key here is ResourceKeys.dst, a different naming range from the
                    // LookupText keys around it, but the encoding call and null check are the
                    // same.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170988241));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.dst);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170980131));
                            return;
                        }
                    }

                    // LookupText196 and LookupText197 follow, each written only when its value is
                    // present.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170988225));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText196);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170980123));
                            return;
                        }
                    }

                    obj = StringUtil.Get(Param, StringTable.fns(-1170988210));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText197);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170980084));
                            return;
                        }
                    }

                    // The key here is LookupText223, encoded and checked in the same way as the
                    // fields before it.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170988194));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText223);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170980076));
                            return;
                        }
                    }

                    // This block and the next write LookupText216 and then LookupText267. Their
                    // order in the payload follows these blocks, not the numbering of the keys.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170988018));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText216);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170980039));
                            return;
                        }
                    }

                    // This block is the last one in the series whose failure message is its own
                    // string-table entry.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170987998));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText267);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, StringTable.fns(-1170980011));
                            return;
                        }
                    }

                    // This block and the next two log an empty message on failure, unlike the
                    // blocks above.
                    obj = StringUtil.Get(Param, StringTable.fns(-1170988181));
                    if (obj != null)
                    {
                        // The value is encoded under ResourceKeys.LookupText328.
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText328);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            // The failure is logged at Error level, but the entry carries no text
                            // naming the field, so the log cannot tell these three blocks apart.
                            ErrorLogger.Log(LogLevel.Error, string.Empty);
                            return;
                        }
                    }

                    obj = StringUtil.Get(Param, StringTable.fns(-1170987952));
                    if (obj != null)
                    {
                        // The key here is ResourceKeys.LookupText445, followed by LookupText446 in
                        // the next block.
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText445);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, string.Empty);
                            return;
                        }
                    }

                    obj = StringUtil.Get(Param, StringTable.fns(-1170987907));
                    if (obj != null)
                    {
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText446);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            ErrorLogger.Log(LogLevel.Error, string.Empty);
                            return;
                        }
                    }

                    // The caller's key comes from FieldKeys, not from the string table. The same
                    // FieldKeys.brw name also appears in the failure text.
                    obj = StringUtil.Get(Param, FieldKeys.brw);
                    if (obj != null)
                    {
                        // The value is encoded under ResourceKeys.LookupText417 and appended
                        // before the amount input type field.
                        str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText417);
                        if (str1 != null)
                        {
                            str2 = str2 + str1;
                        }
                        else
                        {
                            // The message is FieldKeys.bnf, the shared string-table entry and the
                            // key name FieldKeys.brw, so the log names the key that was refused.
                            ErrorLogger.Log(LogLevel.Error, FieldKeys.bnf + StringTable.fns(-1170988880) + FieldKeys.brw);
                            return;
                        }
                    }

                    // nullable stays null unless the FieldKeys.bou value parses to 0 to 3. When it
                    // stays null, none of the tip or cashback branches below run.
                    AmountInputType? nullable = null;
                    // This value goes through EncodeByType instead of EncodeField, because the
                    // number has to be read back before its enum value is known.
                    obj = StringUtil.Get(Param, FieldKeys.bou);
                    if (obj != null)
                    {
                        // The value is first encoded as an int and then read back from hex. For
                        // example, an encoding of "02" parses to 2, which is AMOUNT_AND_TIPS.
                        str3 = TlvCodec2.EncodeByType(obj, typeof(int));
                        // When EncodeByType returns null, no error is logged and nullable stays
                        // null. The amount input type field is then left out, and no tip or
                        // cashback slots are sent.
                        if (str3 != null)
                        {
                            // Base 16 is used because EncodeByType returns the value as hex text.
                            int num2 = IntegerParser.ParseIntWithBase(str3, 16);
                            // The mapping is by number and not by enum declaration order. For
                            // example, 1 selects AMOUNT_AND_CASHBACK and 3 selects
                            // AMOUNT_AND_TIPS_IN_PERCENTAGE.
                            if (num2 == 0)
                            {
                                // AMOUNT_ONLY passes the range check and is encoded like the
                                // others. It matches none of the three branches below, though, so
                                // no slot keys are read for it.
                                nullable = new AmountInputType?(AmountInputType.AMOUNT_ONLY);
                            }
                            else if (num2 == 1)
                            {
                                nullable = new AmountInputType?(AmountInputType.AMOUNT_AND_CASHBACK);
                            }
                            else if (num2 == 2)
                            {
                                nullable = new AmountInputType?(AmountInputType.AMOUNT_AND_TIPS);
                            }
                            else if (num2 == 3)
                            {
                                nullable = new AmountInputType?(AmountInputType.AMOUNT_AND_TIPS_IN_PERCENTAGE);
                            }

                            // A parsed value outside 0 to 3 leaves nullable null and fails this
                            // check, so it is reported instead of being passed on silently.
                            if (!(nullable.GetValueOrDefault() == AmountInputType.AMOUNT_ONLY & nullable.HasValue) && !(nullable.GetValueOrDefault() == AmountInputType.AMOUNT_AND_TIPS & nullable.HasValue) && !(nullable.GetValueOrDefault() == AmountInputType.AMOUNT_AND_TIPS_IN_PERCENTAGE & nullable.HasValue) && !(nullable.GetValueOrDefault() == AmountInputType.AMOUNT_AND_CASHBACK & nullable.HasValue))
                            {
                                // The message combines FieldKeys.bnf and MessageText48 but not the
                                // number that was parsed, so the out-of-range value itself does
                                // not appear in the log.
                                ErrorLogger.Log(LogLevel.Error, FieldKeys.bnf + StringTable.fns(-1170988880) + ReaderMessages.MessageText48);
                                return;
                            }

                            // The enum value is encoded, not the raw number.
                            str1 = TlvCodec2.EncodeField(nullable.Value, ResourceKeys.LookupText326);
                            // This field is written after every simple field and before any slot.
                            // When slots are sent, they always follow it.
                            if (str1 != null)
                            {
                                str2 = str2 + str1;
                            }
                            else
                            {
                                // This message differs from the out-of-range message above, so the
                                // log separates a bad number from a value that encoded as an int
                                // but was refused as an enum.
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + ReaderMessages.MessageText48);
                                return;
                            }
                        }
                    }

                    // Only one of the three branches can run, chosen by the amount input type.
                    // Keys that belong to the other types are ignored even when they are present.
                    if (nullable.GetValueOrDefault() == AmountInputType.AMOUNT_AND_TIPS & nullable.HasValue)
                    {
                        // The array form is optional. When it is absent, the single-slot keys
                        // already in Param are used as they stand.
                        if (StringUtil.ContainsKey(Param, FieldKeys.bos))
                        {
                            // If StringUtil.Get returns null for a key that is present,
                            // obj.GetType() throws on the next line, and the generic catch reports
                            // it with an empty message.
                            obj = StringUtil.Get(Param, FieldKeys.bos);
                            // The cast to object[] needs a reference-type array, so a value-type
                            // array such as int[] throws here and is reported by the generic
                            // catch.
                            if (obj.GetType().IsArray)
                            {
                                // objArray is the caller's array itself. Its elements are placed
                                // into Param as they are, without copying or checking their types.
                                object[] objArray = (object[])obj;
                                // An empty array is rejected rather than treated as clearing the
                                // slots.
                                if (objArray.Length == 0)
                                {
                                    // This return comes before the slot keys are removed, so any
                                    // existing single-slot entries in Param stay untouched.
                                    ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + FieldKeys.bos);
                                    return;
                                }

                                // The old slot entries are cleared first, so a shorter array
                                // leaves no stale values from an earlier call in the later slots.
                                StringUtil.RemoveKey(Param, ReaderMessages.MessageText52);
                                // The removals and puts change the caller's dictionary, and those
                                // changes stay even if a slot fails to format later in this call.
                                StringUtil.RemoveKey(Param, ReaderMessages.MessageText53);
                                StringUtil.RemoveKey(Param, ReaderMessages.MessageText54);
                                // At most three options are used. Elements past index 2 are
                                // dropped silently. For example, a four-element array fills slots
                                // 52, 53 and 54 and ignores the last one.
                                for (int index = 0; index < objArray.Length; ++index)
                                {
                                    // With a one-element array, only slot 52 is set. Slots 53 and
                                    // 54 were just removed, so their blocks below find null and
                                    // write nothing.
                                    if (index == 0)
                                        StringUtil.Put(Param, ReaderMessages.MessageText52, objArray[index]);
                                    else if (index == 1)
                                        StringUtil.Put(Param, ReaderMessages.MessageText53, objArray[index]);
                                    else if (index == 2)
                                        StringUtil.Put(Param, ReaderMessages.MessageText54, objArray[index]);
                                }
                            }
                            else
                            {
                                // This non-array failure uses the same message as the empty-array
                                // case above, so the log does not show which of the two happened.
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + FieldKeys.bos);
                                return;
                            }
                        }

                        // Each slot is checked on its own. A missing first slot does not stop the
                        // second and third from being encoded and appended.
                        obj = StringUtil.Get(Param, ReaderMessages.MessageText52);
                        if (obj != null)
                        {
                            // Each slot gets a new one-element array for FormatAmountField's
                            // failure code, so codes cannot carry over from one slot to the next.
                            int[] numArray1 = new int[1];
                            // FormatAmountField takes the same two extra settings, MessageText58
                            // and MessageText62, for every slot, and reports why it failed through
                            // the one-element array.
                            str1 = TlvCodec2.FormatAmountField(obj, ResourceKeys.LookupText348, StringUtil.Get(Param, ReaderMessages.MessageText58), StringUtil.Get(Param, ReaderMessages.MessageText62), numArray1);
                            // Codes 2, 4, 5 and 6 each get their own message. Any other failure
                            // falls through to the generic message at the end of the block.
                            if (str1 == null && numArray1[0] == 2)
                            {
                                // Code 2 is the only case whose message starts with MessageText58,
                                // one of the two shared settings passed into FormatAmountField.
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText58 + StringTable.fns(-1170988880) + ReaderMessages.MessageText06);
                                return;
                            }

                            if (str1 == null && numArray1[0] == 4)
                            {
                                // Codes 4 and 5 both refer to MessageText62, the second shared
                                // setting, but with different message layouts.
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + ReaderMessages.MessageText62);
                                return;
                            }

                            if (str1 == null && numArray1[0] == 5)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText62 + StringTable.fns(-1170977016));
                                return;
                            }

                            if (str1 == null && numArray1[0] == 6)
                            {
                                // Code 6 in a tip slot uses a different string-table entry from
                                // code 6 in the cashback slots.
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170977007));
                                return;
                            }

                            // A null result with code 0, 1, 3 or above 6 gets past the checks
                            // above and reaches the generic slot message.
                            if (str1 != null)
                            {
                                str2 = str2 + str1;
                            }
                            else
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976966));
                                return;
                            }
                        }

                        // The second tip slot uses LookupText349 but passes the same MessageText58
                        // and MessageText62 settings again, so all three tip slots are formatted
                        // with the same extra settings.
                        obj = StringUtil.Get(Param, ReaderMessages.MessageText53);
                        if (obj != null)
                        {
                            int[] numArray2 = new int[1];
                            // If the MessageText58 or MessageText62 setting is refused, that error
                            // is reported by whichever slot is first present. The later slots are
                            // never reached.
                            str1 = TlvCodec2.FormatAmountField(obj, ResourceKeys.LookupText349, StringUtil.Get(Param, ReaderMessages.MessageText58), StringUtil.Get(Param, ReaderMessages.MessageText62), numArray2);
                            if (str1 == null && numArray2[0] == 2)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText58 + StringTable.fns(-1170988880) + ReaderMessages.MessageText06);
                                return;
                            }

                            if (str1 == null && numArray2[0] == 4)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + ReaderMessages.MessageText62);
                                return;
                            }

                            if (str1 == null && numArray2[0] == 5)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText62 + StringTable.fns(-1170977016));
                                return;
                            }

                            if (str1 == null && numArray2[0] == 6)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170977007));
                                return;
                            }

                            if (str1 != null)
                            {
                                str2 = str2 + str1;
                            }
                            else
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976966));
                                return;
                            }
                        }

                        // The third tip slot uses LookupText350. Any fourth array element has
                        // already been dropped, so no later slot exists.
                        obj = StringUtil.Get(Param, ReaderMessages.MessageText54);
                        if (obj != null)
                        {
                            int[] numArray3 = new int[1];
                            // The failure handling here is the same as for the first two tip
                            // slots.
                            str1 = TlvCodec2.FormatAmountField(obj, ResourceKeys.LookupText350, StringUtil.Get(Param, ReaderMessages.MessageText58), StringUtil.Get(Param, ReaderMessages.MessageText62), numArray3);
                            if (str1 == null && numArray3[0] == 2)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText58 + StringTable.fns(-1170988880) + ReaderMessages.MessageText06);
                                return;
                            }

                            if (str1 == null && numArray3[0] == 4)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + ReaderMessages.MessageText62);
                                return;
                            }

                            if (str1 == null && numArray3[0] == 5)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText62 + StringTable.fns(-1170977016));
                                return;
                            }

                            if (str1 == null && numArray3[0] == 6)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170977007));
                                return;
                            }

                            if (str1 != null)
                            {
                                str2 = str2 + str1;
                            }
                            else
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976966));
                                return;
                            }
                        }
                    }
                    else if (nullable.GetValueOrDefault() == AmountInputType.AMOUNT_AND_TIPS_IN_PERCENTAGE & nullable.HasValue)
                    {
                        // Percentage tips follow the same array steps as fixed tips, but with
                        // FieldKeys.bot and slots MessageText55 to MessageText57.
                        if (StringUtil.ContainsKey(Param, FieldKeys.bot))
                        {
                            obj = StringUtil.Get(Param, FieldKeys.bot);
                            // A value under FieldKeys.bot that is not an array is rejected, even
                            // when it is a single value that could fill one slot.
                            if (obj.GetType().IsArray)
                            {
                                object[] objArray = (object[])obj;
                                if (objArray.Length == 0)
                                {
                                    ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + FieldKeys.bot);
                                    return;
                                }

                                // As with fixed tips, the caller's dictionary keeps these removals
                                // and puts after the call returns.
                                StringUtil.RemoveKey(Param, ReaderMessages.MessageText55);
                                StringUtil.RemoveKey(Param, ReaderMessages.MessageText56);
                                StringUtil.RemoveKey(Param, ReaderMessages.MessageText57);
                                // As with fixed tips, only the first three elements are used.
                                for (int index = 0; index < objArray.Length; ++index)
                                {
                                    if (index == 0)
                                        StringUtil.Put(Param, ReaderMessages.MessageText55, objArray[index]);
                                    else if (index == 1)
                                        StringUtil.Put(Param, ReaderMessages.MessageText56, objArray[index]);
                                    else if (index == 2)
                                        StringUtil.Put(Param, ReaderMessages.MessageText57, objArray[index]);
                                }
                            }
                            else
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + FieldKeys.bot);
                                return;
                            }
                        }

                        // Percentage slots use plain EncodeField rather than FormatAmountField.
                        // MessageText58 and MessageText62 play no part here, and there is no
                        // failure code to check.
                        obj = StringUtil.Get(Param, ReaderMessages.MessageText55);
                        if (obj != null)
                        {
                            // The three slot keys LookupText351 to LookupText353 are written in
                            // slot order, and each only when its slot is present.
                            str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText351);
                            if (str1 != null)
                            {
                                str2 = str2 + str1;
                            }
                            else
                            {
                                // All three percentage slots share this one failure message, so
                                // the log does not say which slot was refused.
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976945));
                                return;
                            }
                        }

                        obj = StringUtil.Get(Param, ReaderMessages.MessageText56);
                        if (obj != null)
                        {
                            str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText352);
                            if (str1 != null)
                            {
                                str2 = str2 + str1;
                            }
                            else
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976945));
                                return;
                            }
                        }

                        obj = StringUtil.Get(Param, ReaderMessages.MessageText57);
                        if (obj != null)
                        {
                            str1 = TlvCodec2.EncodeField(obj, ResourceKeys.LookupText353);
                            if (str1 != null)
                            {
                                str2 = str2 + str1;
                            }
                            else
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976945));
                                return;
                            }
                        }
                    }
                    else if (nullable.GetValueOrDefault() == AmountInputType.AMOUNT_AND_CASHBACK & nullable.HasValue)
                    {
                        // Cashback uses FieldKeys.bor and slots MessageText49 to MessageText51,
                        // with the same array checks, clearing and three-element limit as the tip
                        // branches.
                        if (StringUtil.ContainsKey(Param, FieldKeys.bor))
                        {
                            obj = StringUtil.Get(Param, FieldKeys.bor);
                            // As in the tip branches, an array of a value type fails the object[]
                            // cast and goes to the generic catch rather than this message.
                            if (obj.GetType().IsArray)
                            {
                                object[] objArray = (object[])obj;
                                if (objArray.Length == 0)
                                {
                                    ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + FieldKeys.bor);
                                    return;
                                }

                                // Clearing the old cashback slots first means that a two-element
                                // array, for example, leaves slot 51 empty, and no cashback field
                                // is written for it.
                                StringUtil.RemoveKey(Param, ReaderMessages.MessageText49);
                                StringUtil.RemoveKey(Param, ReaderMessages.MessageText50);
                                StringUtil.RemoveKey(Param, ReaderMessages.MessageText51);
                                for (int index = 0; index < objArray.Length; ++index)
                                {
                                    if (index == 0)
                                        StringUtil.Put(Param, ReaderMessages.MessageText49, objArray[index]);
                                    else if (index == 1)
                                        StringUtil.Put(Param, ReaderMessages.MessageText50, objArray[index]);
                                    else if (index == 2)
                                        StringUtil.Put(Param, ReaderMessages.MessageText51, objArray[index]);
                                }
                            }
                            else
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + FieldKeys.bor);
                                return;
                            }
                        }

                        // Any slot that stays set in Param from an earlier call is sent again,
                        // unless a FieldKeys.bor array in this call clears it first.
                        obj = StringUtil.Get(Param, ReaderMessages.MessageText49);
                        if (obj != null)
                        {
                            int[] numArray1 = new int[1];
                            // Cashback slots use FormatAmountField like fixed tips, with keys
                            // LookupText354 to LookupText356. Only the code-6 and generic failure
                            // messages differ from the tip slots.
                            str1 = TlvCodec2.FormatAmountField(obj, ResourceKeys.LookupText354, StringUtil.Get(Param, ReaderMessages.MessageText58), StringUtil.Get(Param, ReaderMessages.MessageText62), numArray1);
                            if (str1 == null && numArray1[0] == 2)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText58 + StringTable.fns(-1170988880) + ReaderMessages.MessageText06);
                                return;
                            }

                            if (str1 == null && numArray1[0] == 4)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + ReaderMessages.MessageText62);
                                return;
                            }

                            if (str1 == null && numArray1[0] == 5)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText62 + StringTable.fns(-1170977016));
                                return;
                            }

                            if (str1 == null && numArray1[0] == 6)
                            {
                                // This code-6 message is specific to cashback and is shared by all
                                // three cashback slots.
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976940));
                                return;
                            }

                            if (str1 != null)
                            {
                                str2 = str2 + str1;
                            }
                            else
                            {
                                // The generic cashback failure message is also shared across the
                                // three slots.
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976900));
                                return;
                            }
                        }

                        obj = StringUtil.Get(Param, ReaderMessages.MessageText50);
                        if (obj != null)
                        {
                            int[] numArray2 = new int[1];
                            // The second cashback slot reads MessageText58 and MessageText62
                            // again, so it gets the same extra settings as the first.
                            str1 = TlvCodec2.FormatAmountField(obj, ResourceKeys.LookupText355, StringUtil.Get(Param, ReaderMessages.MessageText58), StringUtil.Get(Param, ReaderMessages.MessageText62), numArray2);
                            if (str1 == null && numArray2[0] == 2)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText58 + StringTable.fns(-1170988880) + ReaderMessages.MessageText06);
                                return;
                            }

                            if (str1 == null && numArray2[0] == 4)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + ReaderMessages.MessageText62);
                                return;
                            }

                            if (str1 == null && numArray2[0] == 5)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText62 + StringTable.fns(-1170977016));
                                return;
                            }

                            if (str1 == null && numArray2[0] == 6)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976940));
                                return;
                            }

                            if (str1 != null)
                            {
                                str2 = str2 + str1;
                            }
                            else
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976900));
                                return;
                            }
                        }

                        obj = StringUtil.Get(Param, ReaderMessages.MessageText51);
                        if (obj != null)
                        {
                            int[] numArray3 = new int[1];
                            // The third cashback slot uses LookupText356, and its error handling
                            // matches the two slots above it.
                            str1 = TlvCodec2.FormatAmountField(obj, ResourceKeys.LookupText356, StringUtil.Get(Param, ReaderMessages.MessageText58), StringUtil.Get(Param, ReaderMessages.MessageText62), numArray3);
                            if (str1 == null && numArray3[0] == 2)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText58 + StringTable.fns(-1170988880) + ReaderMessages.MessageText06);
                                return;
                            }

                            if (str1 == null && numArray3[0] == 4)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170988880) + ReaderMessages.MessageText62);
                                return;
                            }

                            if (str1 == null && numArray3[0] == 5)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText62 + StringTable.fns(-1170977016));
                                return;
                            }

                            if (str1 == null && numArray3[0] == 6)
                            {
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976940));
                                return;
                            }

                            // This is the same null check as in the other slots, written in
                            // inverted form: it stops on failure and appends otherwise.
                            if (str1 == null)
                            {
                                // This message is the same one the first two cashback slots log
                                // for a failure that has no code of its own.
                                ErrorLogger.Log(LogLevel.Error, ReaderMessages.MessageText07 + StringTable.fns(-1170976900));
                                return;
                            }

                            // This is the last append in the build. Nothing more is added to str2
                            // after the amount-type branches.
                            str2 = str2 + str1;
                        }
                    }
                }
                catch (Exception)
                {
                    // The exception is discarded and an empty message is logged. Any change to
                    // Param made before the throw stays in place, and so does any clearing of
                    // currentOperation.
                    ErrorLogger.Log(LogLevel.Error, string.Empty);
                    return;
                }

                // The shared reader state is reset only after a payload has been fully built, so a
                // failed build leaves the state from the previous command unchanged.
                CardReaderController.isCardPresent = false;
                // Both flags are static, so clearing them here changes what every reader of
                // CardReaderController sees, not just this instance.
                CardReaderController.Compressed = false;
                // MessageBus.SendNextQueued() is called with no argument before the new message is made, and
                // again with the message just after.
                MessageBus.SendNextQueued();
                // The send counter restarts for the new message, so retries are counted per
                // command.
                CardReaderController.SendCount = 0;
                // The hex payload becomes the command body here. It is stored as CurrentMessage
                // before it is queued.
                CardReaderController.CurrentMessage = new CommandMessage(CommandCodes.ejo, CardReaderController.DefaultFlag, Channel.Default, TlvCodec2.HexStringToBytes(str2));
                // WriteMessage receives the same object just stored in CurrentMessage, so
                // CurrentMessage holds exactly what was passed for writing.
                MessageBus.WriteMessage(CardReaderController.CurrentMessage);
            }
        }
    }
}
