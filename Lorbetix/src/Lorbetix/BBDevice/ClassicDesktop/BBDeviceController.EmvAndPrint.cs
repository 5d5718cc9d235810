/*
 * Exposes the controller's EMV transaction, selection, confirmation, printing and prompt commands.
 * Each public command logs its call, runs the same chain of guards, and then dispatches to one of
 * three back ends. Dispatch goes to IccChannel when IsAudioOrDirectUsb is true, to sessionManager
 * when DirectMode is set, and to PlainChannel otherwise. Commands that a back end lacks report
 * CMD_NOT_AVAILABLE instead of sending anything. startEmv does most of the work: it normalises the
 * caller's option, transaction type, card check mode and currency entries into the types each back
 * end expects. For the direct and plain back ends it also copies a fixed set of further keys into
 * a fresh request dictionary.
 */
using Lorbetix.ValsaVel.ClassicDesktop;
using System;
using CurrencyModeCode = Lorbetix.ValsaVel.ClassicDesktop.TransactionType;
using TransactionType2 = almelor.TransactionType2;
using TransactionType3 = Lorbetix.ValsaVel.ClassicDesktop.TransactionType;

namespace Lorbetix.BBDevice.ClassicDesktop {
    public partial class BBDeviceController {
        /// <summary>
        /// Starts an EMV transaction from a loosely typed dictionary. The three branches share one
        /// option-parsing rule but differ in what they forward. The audio/USB branch edits the
        /// caller's dictionary in place and passes it on whole. The direct and plain branches build
        /// a separate request holding only the keys they name. On every INPUT_INVALID return,
        /// nothing reaches a back end, because the send call is the last step of each branch.
        /// </summary>
        public void startEmv(System.Collections.Generic.Dictionary<string, object> data) {
            // Logging happens before any guard, so a call that is later rejected still leaves a
            // FUNCTION log entry with its arguments.
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170987351), StringTable.Get(-1170983980) + DataConverter.FormatDictionary(data), LogCategory.FUNCTION);
            // Guards run in a fixed order: listener, link state, then connection phase. A failure
            // at any step ends the call before the dictionary is touched.
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            // A connection phase of NONE is reported as COMM_LINK_UNINITIALIZED with an empty
            // message.
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(
                Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            
            // IsAudioOrDirectUsb is tested before DirectMode, so when both hold, the IccChannel
            // path wins.
            if (IsAudioOrDirectUsb())
            {
                // A null argument becomes an empty dictionary. With no option, no transaction type
                // and no card mode, the call still proceeds with option START and check mode
                // INSERT.
                if (data == null) data = new System.Collections.Generic.Dictionary<string, object>();

                EmvOption option;

                // Option parsing accepts three shapes. A missing or null entry means START, and an
                // EmvOption value is taken as is. A string is compared ordinal and
                // case-insensitive: empty or the first accepted text means START, and the second
                // accepted text means START_WITH_FORCE_ONLINE. Any other string, or a value of any
                // other type such as an int, reports INPUT_INVALID.
                if (DictionaryHelper2.Get(data, StringTable.Get(-1170987334)) == null)
                {
                    option = EmvOption.START;
                }
                else if (DictionaryHelper2.Get(data, StringTable.Get(-1170987334)) is EmvOption)
                {
                    // In this branch an EmvOption value is not narrowed to the two known members;
                    // it goes straight to LedMapper.Map below. The other two branches reject
                    // unknown members in their switch.
                    option = (EmvOption)DictionaryHelper2.Get(data, StringTable.Get(-1170987334));
                }
                else if (DictionaryHelper2.Get(data, StringTable.Get(-1170987334)) is String)
                {
                    if (((System.String)DictionaryHelper2.Get(data, StringTable.Get(-1170987334))).Equals(string.Empty, StringComparison.OrdinalIgnoreCase) || ((System.String)DictionaryHelper2.Get(data, StringTable.Get(-1170987334))).Equals(StringTable.Get(-1170987318), StringComparison.OrdinalIgnoreCase)) { option = EmvOption.START; }
                    else if (((System.String)DictionaryHelper2.Get(data, StringTable.Get(-1170987334))).Equals(StringTable.Get(-1170987322), StringComparison.OrdinalIgnoreCase)) { option = EmvOption.START_WITH_FORCE_ONLINE; }
                    else { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                }
                else { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                // Overwrites the caller's option entry with the mapped value, so the caller's
                // dictionary no longer holds what it passed in.
                DictionaryHelper2.Put(data, StringTable.Get(-1170987334), LedMapper.Map(option));

                // The entry that the other two branches convert as a currency-character array is
                // removed here, so IccChannel never receives it.
                if (data.ContainsKey(StringTable.Get(-1170985528)))
                {
                    data.Remove(StringTable.Get(-1170985528));
                }
                // The transaction type is converted only when its key is present. A value of the
                // wrong type makes the cast throw, which is caught and reported as INPUT_INVALID
                // before anything is sent.
                if (data.ContainsKey(StringTable.Get(-1170985596)))
                {
                    TransactionType type;
                    try { type = (TransactionType)DictionaryHelper2.Get(data, StringTable.Get(-1170985596)); } catch (Exception) { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                    CurrencyModeCode rawType = LedMapper.Map(type);
                    // The converted value replaces the original under the same key in the caller's
                    // dictionary.
                    DictionaryHelper2.Put(data, StringTable.Get(-1170985596), rawType);
                }
                // The card check mode is converted the same way as the transaction type. When the
                // key is absent, INSERT is written, so IccChannel always receives a mode.
                if (data.ContainsKey(StringTable.Get(-1170988333)))
                {
                    CheckCardMode mode;
                    try { mode = (CheckCardMode)DictionaryHelper2.Get(data, StringTable.Get(-1170988333)); } catch (Exception) { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                    emvswipeapi_pcwd.CheckCardMode mode2 = LedMapper.Map(mode);
                    DictionaryHelper2.Put(data, StringTable.Get(-1170988333), mode2);
                } else {
                    DictionaryHelper2.Put(data, StringTable.Get(-1170988333), emvswipeapi_pcwd.CheckCardMode.INSERT);
                }
                // Receives the caller's own dictionary after the in-place edits above, with every
                // other key left untouched.
                IccChannel.StartEmv(data);
            }
            else if (DirectMode)
            {
                // Unlike the audio branch, this branch leaves the caller's dictionary unchanged
                // and builds a new request. Keys not named below are dropped.
                if (data == null) data = new System.Collections.Generic.Dictionary<string, object>();
                System.Collections.Generic.Dictionary<string, object> request = new System.Collections.Generic.Dictionary<string, object>();
                EmvOption option;
                if (DictionaryHelper2.Get(data, StringTable.Get(-1170987334)) == null)
                {
                    option = EmvOption.START;
                }
                else if (DictionaryHelper2.Get(data, StringTable.Get(-1170987334)) is EmvOption)
                {
                    option = (EmvOption)DictionaryHelper2.Get(data, StringTable.Get(-1170987334));
                }
                else if (DictionaryHelper2.Get(data, StringTable.Get(-1170987334)) is String)
                {
                    if (((System.String)DictionaryHelper2.Get(data, StringTable.Get(-1170987334))).Equals(string.Empty, StringComparison.OrdinalIgnoreCase) || ((System.String)DictionaryHelper2.Get(data, StringTable.Get(-1170987334))).Equals(StringTable.Get(-1170987318), StringComparison.OrdinalIgnoreCase)) { option = EmvOption.START; }
                    else if (((System.String)DictionaryHelper2.Get(data, StringTable.Get(-1170987334))).Equals(StringTable.Get(-1170987322), StringComparison.OrdinalIgnoreCase)) { option = EmvOption.START_WITH_FORCE_ONLINE; }
                    else { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                }
                else { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }

                // Only START and START_WITH_FORCE_ONLINE are translated to the almelor enum. Any
                // other EmvOption member, which can arrive through the typed-value case above,
                // reports INPUT_INVALID.
                switch (option)
                {
                    case EmvOption.START: DictionaryHelper2.Put(request, StringTable.Get(-1170987334), almelor.EmvOption.START); break;
                    case EmvOption.START_WITH_FORCE_ONLINE: DictionaryHelper2.Put(request, StringTable.Get(-1170987334), almelor.EmvOption.START_WITH_FORCE_ONLINE); break;
                    default: reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return;
                }
                // Each present key is copied with its value unchanged, so type checking for these
                // entries is left to sessionManager.
                if (data.ContainsKey(StringTable.Get(-1170988276))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988276), DictionaryHelper2.Get(data, StringTable.Get(-1170988276))); }
                if (data.ContainsKey(StringTable.Get(-1170988262))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988262), DictionaryHelper2.Get(data, StringTable.Get(-1170988262))); }
                if (data.ContainsKey(StringTable.Get(-1170987292))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987292), DictionaryHelper2.Get(data, StringTable.Get(-1170987292))); }
                if (data.ContainsKey(StringTable.Get(-1170988313))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988313), DictionaryHelper2.Get(data, StringTable.Get(-1170988313))); }
                if (data.ContainsKey(StringTable.Get(-1170987254))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987254), DictionaryHelper2.Get(data, StringTable.Get(-1170987254))); }
                if (data.ContainsKey(StringTable.Get(-1170987248))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987248), DictionaryHelper2.Get(data, StringTable.Get(-1170987248))); }
                if (data.ContainsKey(StringTable.Get(-1170987215))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987215), DictionaryHelper2.Get(data, StringTable.Get(-1170987215))); }
                if (data.ContainsKey(StringTable.Get(-1170987194))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987194), DictionaryHelper2.Get(data, StringTable.Get(-1170987194))); }
                if (data.ContainsKey(StringTable.Get(-1170987165))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987165), DictionaryHelper2.Get(data, StringTable.Get(-1170987165))); }
                // This key and the last few below are tested with DictionaryHelper2.HasKey rather
                // than ContainsKey. Which test applies depends on the key, so keep each line's
                // test when editing.
                if (DictionaryHelper2.HasKey(data, ReaderMessages.MessageText63)) { DictionaryHelper2.Put(request, ReaderMessages.MessageText63, DictionaryHelper2.Get(data, ReaderMessages.MessageText63)); }
                if (data.ContainsKey(StringTable.Get(-1170985486))) { DictionaryHelper2.Put(request, StringTable.Get(-1170985486), DictionaryHelper2.Get(data, StringTable.Get(-1170985486))); }
                if (data.ContainsKey(StringTable.Get(-1170988543))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988543), DictionaryHelper2.Get(data, StringTable.Get(-1170988543))); }
                if (data.ContainsKey(StringTable.Get(-1170988524))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988524), DictionaryHelper2.Get(data, StringTable.Get(-1170988524))); }
                // The currency entry must be a CurrencyCharacter array, which is converted for the
                // almelor side. Any other value, including null, reports INPUT_INVALID and
                // abandons the partly built request.
                if (data.ContainsKey(StringTable.Get(-1170985528)))
                {
                    object currencyCode = DictionaryHelper2.Get(data, StringTable.Get(-1170985528));
                    if (currencyCode is CurrencyCharacter[]) { DictionaryHelper2.Put(request, StringTable.Get(-1170985528), DataConverter.ToUniversalCurrency((CurrencyCharacter[]) currencyCode)); }
                    else { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                }
                if (data.ContainsKey(StringTable.Get(-1170988241))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988241), DictionaryHelper2.Get(data, StringTable.Get(-1170988241))); }
                if (data.ContainsKey(StringTable.Get(-1170988225))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988225), DictionaryHelper2.Get(data, StringTable.Get(-1170988225))); }
                if (data.ContainsKey(StringTable.Get(-1170988210))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988210), DictionaryHelper2.Get(data, StringTable.Get(-1170988210))); }
                // The transaction type is translated to TransactionType2. A wrong-typed value is
                // caught and reported as INPUT_INVALID.
                if (data.ContainsKey(StringTable.Get(-1170985596)))
                {
                    TransactionType type;
                    try { type = (TransactionType)DictionaryHelper2.Get(data, StringTable.Get(-1170985596)); } catch (Exception) { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                    TransactionType2 universalType = DataConverter.ToUniversalTransactionType(type);
                    DictionaryHelper2.Put(request, StringTable.Get(-1170985596), universalType);
                }
                if (data.ContainsKey(StringTable.Get(-1170987123))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987123), DictionaryHelper2.Get(data, StringTable.Get(-1170987123))); }
                // The card check mode is translated to the almelor enum, with INSERT written when
                // the key is absent, so the request always carries a mode.
                if (data.ContainsKey(StringTable.Get(-1170988333)))
                {
                    CheckCardMode mode;
                    try { mode = (CheckCardMode)DictionaryHelper2.Get(data, StringTable.Get(-1170988333)); } catch (Exception) { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                    almelor.CheckCardMode mode2 = DataConverter.ToUniversalCheckCardMode(mode);
                    DictionaryHelper2.Put(request, StringTable.Get(-1170988333), mode2);
                } else {
                    DictionaryHelper2.Put(request, StringTable.Get(-1170988333), almelor.CheckCardMode.INSERT);
                }
                if (data.ContainsKey(StringTable.Get(-1170987106))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987106), DictionaryHelper2.Get(data, StringTable.Get(-1170987106))); }
                if (data.ContainsKey(StringTable.Get(-1170987098))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987098), DictionaryHelper2.Get(data, StringTable.Get(-1170987098))); }
                if (data.ContainsKey(StringTable.Get(-1170987082))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987082), DictionaryHelper2.Get(data, StringTable.Get(-1170987082))); }
                if (data.ContainsKey(StringTable.Get(-1170987046))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987046), DictionaryHelper2.Get(data, StringTable.Get(-1170987046))); }
                if (data.ContainsKey(StringTable.Get(-1170987040))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987040), DictionaryHelper2.Get(data, StringTable.Get(-1170987040))); }
                if (data.ContainsKey(StringTable.Get(-1170987023))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987023), DictionaryHelper2.Get(data, StringTable.Get(-1170987023))); }
                
                if (data.ContainsKey(StringTable.Get(-1170988194))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988194), DictionaryHelper2.Get(data, StringTable.Get(-1170988194))); }
                if (data.ContainsKey(StringTable.Get(-1170988018))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988018), DictionaryHelper2.Get(data, StringTable.Get(-1170988018))); }
                if (data.ContainsKey(StringTable.Get(-1170987998))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987998), DictionaryHelper2.Get(data, StringTable.Get(-1170987998))); }
                if (data.ContainsKey(StringTable.Get(-1170987957))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987957), DictionaryHelper2.Get(data, StringTable.Get(-1170987957))); }
                if (data.ContainsKey(StringTable.Get(-1170988181))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988181), DictionaryHelper2.Get(data, StringTable.Get(-1170988181))); }
                if (DictionaryHelper2.HasKey(data, StringTable.Get(-1170987952))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987952), DictionaryHelper2.Get(data, StringTable.Get(-1170987952))); }
                if (DictionaryHelper2.HasKey(data, StringTable.Get(-1170987907))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987907), DictionaryHelper2.Get(data, StringTable.Get(-1170987907))); }
                if (DictionaryHelper2.HasKey(data, FieldKeys.OptionalKey1)) { DictionaryHelper2.Put(request, FieldKeys.OptionalKey1, DictionaryHelper2.Get(data, FieldKeys.OptionalKey1)); }
                if (DictionaryHelper2.HasKey(data, FieldKeys.OptionalKey2)) { DictionaryHelper2.Put(request, FieldKeys.OptionalKey2, DictionaryHelper2.Get(data, FieldKeys.OptionalKey2)); }
                if (DictionaryHelper2.HasKey(data, FieldKeys.OptionalKey3)) { DictionaryHelper2.Put(request, FieldKeys.OptionalKey3, DictionaryHelper2.Get(data, FieldKeys.OptionalKey3)); }
                if (DictionaryHelper2.HasKey(data, FieldKeys.OptionalKey4)) { DictionaryHelper2.Put(request, FieldKeys.OptionalKey4, DictionaryHelper2.Get(data, FieldKeys.OptionalKey4)); }
                if (DictionaryHelper2.HasKey(data, FieldKeys.OptionalKey5)) { DictionaryHelper2.Put(request, FieldKeys.OptionalKey5, DictionaryHelper2.Get(data, FieldKeys.OptionalKey5)); }
                // The request now holds the translated option, the card check mode and whichever
                // optional keys the caller supplied.
                sessionManager.StartEmv(request);
            }
            else
            {
                // The plain branch also builds a fresh request, but it forwards a smaller key set
                // than the direct branch. It is the only branch that handles the card scheme
                // entry.
                if (data == null) data = new System.Collections.Generic.Dictionary<string, object>();
                System.Collections.Generic.Dictionary<string, object> request = new System.Collections.Generic.Dictionary<string, object>();
                EmvOption option;

                if (DictionaryHelper2.Get(data, StringTable.Get(-1170987334)) == null)
                {
                    option = EmvOption.START;
                }
                else if (DictionaryHelper2.Get(data, StringTable.Get(-1170987334)) is EmvOption)
                {
                    option = (EmvOption)DictionaryHelper2.Get(data, StringTable.Get(-1170987334));
                }
                else if (DictionaryHelper2.Get(data, StringTable.Get(-1170987334)) is String)
                {
                    if (((System.String)DictionaryHelper2.Get(data, StringTable.Get(-1170987334))).Equals(string.Empty, StringComparison.OrdinalIgnoreCase) || ((System.String)DictionaryHelper2.Get(data, StringTable.Get(-1170987334))).Equals(StringTable.Get(-1170987318), StringComparison.OrdinalIgnoreCase)) { option = EmvOption.START; }
                    else if (((System.String)DictionaryHelper2.Get(data, StringTable.Get(-1170987334))).Equals(StringTable.Get(-1170987322), StringComparison.OrdinalIgnoreCase)) { option = EmvOption.START_WITH_FORCE_ONLINE; }
                    else { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                }
                else { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }

                // Same two accepted options as the direct branch, translated here to the StartMode
                // enum.
                switch (option)
                {
                    case EmvOption.START: DictionaryHelper2.Put(request, StringTable.Get(-1170987334), StartMode.START); break;
                    case EmvOption.START_WITH_FORCE_ONLINE: DictionaryHelper2.Put(request, StringTable.Get(-1170987334), StartMode.START_WITH_FORCE_ONLINE); break;
                    default: reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return;
                }
                if (data.ContainsKey(StringTable.Get(-1170988313))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988313), DictionaryHelper2.Get(data, StringTable.Get(-1170988313))); }
                if (data.ContainsKey(StringTable.Get(-1170987254))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987254), DictionaryHelper2.Get(data, StringTable.Get(-1170987254))); }
                if (data.ContainsKey(StringTable.Get(-1170987248))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987248), DictionaryHelper2.Get(data, StringTable.Get(-1170987248))); }
                if (data.ContainsKey(StringTable.Get(-1170987215))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987215), DictionaryHelper2.Get(data, StringTable.Get(-1170987215))); }
                if (data.ContainsKey(StringTable.Get(-1170987194))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987194), DictionaryHelper2.Get(data, StringTable.Get(-1170987194))); }
                if (data.ContainsKey(StringTable.Get(-1170987165))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987165), DictionaryHelper2.Get(data, StringTable.Get(-1170987165))); }
                if (data.ContainsKey(StringTable.Get(-1170987098))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987098), DictionaryHelper2.Get(data, StringTable.Get(-1170987098))); }
                if (data.ContainsKey(StringTable.Get(-1170987082))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987082), DictionaryHelper2.Get(data, StringTable.Get(-1170987082))); }
                if (data.ContainsKey(StringTable.Get(-1170987046))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987046), DictionaryHelper2.Get(data, StringTable.Get(-1170987046))); }
                if (data.ContainsKey(StringTable.Get(-1170987040))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987040), DictionaryHelper2.Get(data, StringTable.Get(-1170987040))); }
                if (data.ContainsKey(StringTable.Get(-1170987023))) { DictionaryHelper2.Put(request, StringTable.Get(-1170987023), DictionaryHelper2.Get(data, StringTable.Get(-1170987023))); }
                // The card check mode maps to the wisepad_pcwd_ver1 enum through
                // DataConverter.Convert, with INSERT as the default when the key is absent.
                if (data.ContainsKey(StringTable.Get(-1170988333)))
                {
                    CheckCardMode mode;
                    try { mode = (CheckCardMode)DictionaryHelper2.Get(data, StringTable.Get(-1170988333)); } catch (Exception) { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                    wisepad_pcwd_ver1.CheckCardMode mode2 = DataConverter.Convert(mode);
                    DictionaryHelper2.Put(request, StringTable.Get(-1170988333), mode2);
                } else {
                    DictionaryHelper2.Put(request, StringTable.Get(-1170988333), wisepad_pcwd_ver1.CheckCardMode.INSERT);
                }
                if (data.ContainsKey(StringTable.Get(-1170985486))) { DictionaryHelper2.Put(request, StringTable.Get(-1170985486), DictionaryHelper2.Get(data, StringTable.Get(-1170985486))); }
                if (data.ContainsKey(StringTable.Get(-1170988543))) { DictionaryHelper2.Put(request, string.Empty, DictionaryHelper2.Get(data, StringTable.Get(-1170988543))); }
                if (data.ContainsKey(StringTable.Get(-1170988524))) { DictionaryHelper2.Put(request, StringTable.Get(-1170988524), DictionaryHelper2.Get(data, StringTable.Get(-1170988524))); }
                // The transaction type converts to the ValsaVel TransactionType, named here
                // through the TransactionType3 alias.
                if (data.ContainsKey(StringTable.Get(-1170985596)))
                {
                    TransactionType type;
                    try { type = (TransactionType)DictionaryHelper2.Get(data, StringTable.Get(-1170985596)); } catch (Exception) { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                    TransactionType3 type2 = DataConverter.Convert(type);
                    DictionaryHelper2.Put(request, StringTable.Get(-1170985596), type2);
                }
                // Same array-only rule for the currency entry as the direct branch, but converted
                // through DataConverter.Convert.
                if (data.ContainsKey(StringTable.Get(-1170985528)))
                {
                    object currencyCode = DictionaryHelper2.Get(data, StringTable.Get(-1170985528));
                    if (currencyCode is CurrencyCharacter[]) { DictionaryHelper2.Put(request, StringTable.Get(-1170985528), DataConverter.Convert((CurrencyCharacter[])currencyCode)); }
                    else { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                }
                // The card scheme is converted only in this branch. A wrong-typed value reports
                // INPUT_INVALID.
                if (data.ContainsKey(StringTable.Get(-1170987890)))
                {
                    CardScheme type;
                    try { type = (CardScheme)DictionaryHelper2.Get(data, StringTable.Get(-1170987890)); } catch (Exception) { reportErrorCommInternal(Error.INPUT_INVALID, string.Empty); return; }
                    wisepad_pcwd_ver1.CardScheme cardScheme = DataConverter.Convert(type);
                    DictionaryHelper2.Put(request, StringTable.Get(-1170987890), cardScheme);
                }
                // Hands the finished request to PlainChannel.SendConfigRecord as the last step of
                // the plain branch.
                PlainChannel.SendConfigRecord(request);
            }
        }

        /// <summary>
        /// Forwards the chosen application index to whichever back end is active. The index is
        /// passed through without any range check here.
        /// </summary>
        public void selectApplication(int index) {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170987887), StringTable.Get(-1170987843) + index, LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            // Each back end has its own call for the same action: SelectItem, SelectApplication or
            // SetSlot.
            if (IsAudioOrDirectUsb()) IccChannel.SelectItem(index);
            else if (DirectMode) sessionManager.SelectApplication(index);
            else PlainChannel.SetSlot(index);
        }

        /// <summary>
        /// Forwards an account type index. Only the audio/USB and direct back ends support this;
        /// the plain back end reports CMD_NOT_AVAILABLE.
        /// </summary>
        public void selectAccountType(int index) {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170988668) + FieldKeys.SelectAccountType + StringTable.Get(-1170981385), StringTable.Get(-1170987843) + index, LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            // On the audio/USB back end the index goes to SelectHostItem.
            if (IsAudioOrDirectUsb()) IccChannel.SelectHostItem(index);
            else if (DirectMode) sessionManager.SelectAccountType(index);
            else reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + FieldKeys.SelectAccountType);
        }

        /// <summary>
        /// Cancels application selection. Every back end supports it, each through its own call.
        /// </summary>
        public void cancelSelectApplication() {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170987827), string.Empty, LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            // On the audio/USB back end, cancelling application selection is sent as
            // IccChannel.ReadKeys.
            if (IsAudioOrDirectUsb()) IccChannel.ReadKeys();
            else if (DirectMode) sessionManager.CancelSelectApplication();
            else PlainChannel.ClearSlot();
        }

        /// <summary>
        /// Cancels account type selection. The plain back end reports CMD_NOT_AVAILABLE, mirroring
        /// selectAccountType.
        /// </summary>
        public void cancelSelectAccountType() {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170988668) + FieldKeys.CancelSelectAccountType + StringTable.Get(-1170981385), string.Empty, LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            // On the audio/USB back end this cancel is sent as IccChannel.ResetDevice.
            if (IsAudioOrDirectUsb()) IccChannel.ResetDevice();
            else if (DirectMode) sessionManager.CancelSelectAccountType();
            else reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + FieldKeys.CancelSelectAccountType);
        }

        /// <summary>
        /// Passes the online processing result string unchanged to the active back end. Its format
        /// is left to the receiving channel.
        /// </summary>
        public void sendOnlineProcessResult(string tlv) {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170987793), StringTable.Get(-1170987775) + tlv, LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            // The same tlv string becomes SendOptionalData on IccChannel and SendDataItem on
            // PlainChannel.
            if (IsAudioOrDirectUsb()) IccChannel.SendOptionalData(tlv);
            else if (DirectMode) sessionManager.SendOnlineProcessResult(tlv);
            else PlainChannel.SendDataItem(tlv);
        }

        /// <summary>
        /// Passes the terminal time string through unchanged. No parsing or validation happens
        /// here.
        /// </summary>
        public void sendTerminalTime(string terminalTime) {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170987745), StringTable.Get(-1170987720) + terminalTime, LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            // On PlainChannel the string goes to SendHexBytes, so that back end receives it under
            // its hex-bytes call.
            if (IsAudioOrDirectUsb()) IccChannel.SendIdentifier(terminalTime);
            else if (DirectMode) sessionManager.SendTerminalTime(terminalTime);
            else PlainChannel.SendHexBytes(terminalTime);
        }

        /// <summary>
        /// Sends the final confirmation flag to every back end type.
        /// </summary>
        public void sendFinalConfirmResult(bool isConfirmed) {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170987711), StringTable.Get(-1170987680) + isConfirmed.ToString(), LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            // The flag maps to SetTertiaryFlag on IccChannel and SetFlag36 on PlainChannel.
            if (IsAudioOrDirectUsb()) IccChannel.SetTertiaryFlag(isConfirmed);
            else if (DirectMode) sessionManager.SendFinalConfirmResult(isConfirmed);
            else PlainChannel.SetFlag36(isConfirmed);
        }

        /// <summary>
        /// Only the direct back end supports the amount confirmation result; both other back ends
        /// report CMD_NOT_AVAILABLE.
        /// </summary>
        public void setAmountConfirmResult(bool isConfirmed) {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170987658), StringTable.Get(-1170987680) + isConfirmed.ToString(), LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }
            if (IsAudioOrDirectUsb()) reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + FieldKeys.SetAmountConfirmResult);
            else if (DirectMode) sessionManager.SetAmountConfirmResult(isConfirmed);
            else reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + FieldKeys.SetAmountConfirmResult);
        }

        /// <summary>
        /// Sends an amount confirmation flag to the active back end. It maps to SetPrimaryFlag on
        /// IccChannel, SendAmountConfirmFlag on sessionManager, and SetFlag68 on PlainChannel.
        /// </summary>
        private void SendFlagCommand(bool amountConfirmResult)
        {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170987610), StringTable.Get(-1170987579) + amountConfirmResult.ToString(), LogCategory.FUNCTION);
            // Unlike the public commands in this class, this one calls no ValidateLinkState; only
            // the listener and NONE-phase checks run first.
            if (!EnsureListenerSet()) return;
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }

            if (IsAudioOrDirectUsb()) IccChannel.SetPrimaryFlag(amountConfirmResult);
            else if (DirectMode) sessionManager.SendAmountConfirmFlag(amountConfirmResult);
            else PlainChannel.SetFlag68(amountConfirmResult);
        }

        /// <summary>
        /// Overload that also carries a tlv string. The log line appends the tlv after the flag.
        /// </summary>
        public void sendFinalConfirmResult(bool isConfirmed, string tlv) {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170987711), StringTable.Get(-1170987680) + isConfirmed.ToString() + StringTable.Get(-1170987607) + tlv, LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            // IccChannel and sessionManager receive both the flag and the tlv. PlainChannel gets
            // the same SetFlag36 call as the one-argument overload.
            if (IsAudioOrDirectUsb()) IccChannel.SetTertiaryFlag(isConfirmed, tlv);
            else if (DirectMode) sessionManager.SendFinalConfirmResult(isConfirmed, tlv);
            else PlainChannel.SetFlag36(isConfirmed);
        }

        /// <summary>
        /// Starts printing. Only the direct back end supports it; the count and timeout are passed
        /// through without range checks.
        /// </summary>
        public void startPrint(int numOfReceipt, int reprintOrPrintNextTimeout) {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170987543), StringTable.Get(-1170987524) + numOfReceipt + StringTable.Get(-1170990587) + reprintOrPrintNextTimeout, LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            // Here a NONE connection phase reports CMD_NOT_AVAILABLE with the print command name,
            // instead of the COMM_LINK_UNINITIALIZED used by the other commands.
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170981202)); return; }            
            if (IsAudioOrDirectUsb()) reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, StringTable.Get(-1170990536));
            else if (DirectMode)
            {
                // The two integers are boxed into a new request dictionary under their own keys
                // for sessionManager.StartPrint.
                System.Collections.Generic.Dictionary<string, object> request = new System.Collections.Generic.Dictionary<string, object>();
                DictionaryHelper2.Put(request, StringTable.Get(-1170990502), numOfReceipt);
                DictionaryHelper2.Put(request, StringTable.Get(-1170990481), reprintOrPrintNextTimeout);
                sessionManager.StartPrint(request);
            }
            else reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170981202));
        }

        /// <summary>
        /// Sends raw print bytes. The array is logged through DataConverter.Convert before any
        /// guard runs.
        /// </summary>
        public void sendPrintData(byte[] data) {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170990478), StringTable.Get(-1170983980) + DataConverter.Convert(data), LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            // A BLUETOOTH_SMART phase is rejected before the NONE check. That link type therefore
            // reports CMD_NOT_AVAILABLE even when DirectMode is set.
            if (GetConnectionPhase() == LinkState.BLUETOOTH_SMART) { reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170981199)); return; }
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            if (IsAudioOrDirectUsb()) reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, StringTable.Get(-1170990438));
            else if (DirectMode) sessionManager.SendPrintData(data);
            else reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170981199));
        }

        /// <summary>
        /// Shows a prompt through the direct back end. The option and icon entries are converted in
        /// the caller's own dictionary before it is forwarded.
        /// </summary>
        public void displayPrompt(System.Collections.Generic.Dictionary<string, object> data) {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170990415), StringTable.Get(-1170983980) + DataConverter.FormatDictionary(data), LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.BLUETOOTH_SMART) { reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170990375)); return; }
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            // The audio/USB case returns early with CMD_NOT_AVAILABLE, before the option and icon
            // entries are read.
            if (IsAudioOrDirectUsb()) { reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170990375)); return; }
            // Both values are nullable, so an absent key or a null entry leaves them without a
            // value and nothing is converted for that key.
            System.Nullable<DisplayPromptOption> displayPromptOption = null;
            // A value of the wrong type throws on the nullable cast and reports INPUT_INVALID.
            // This check runs before the DirectMode test, so the plain back end reports
            // INPUT_INVALID for bad input, not CMD_NOT_AVAILABLE.
            try { displayPromptOption = (DisplayPromptOption?) DictionaryHelper2.Get(data, StringTable.Get(-1170990355)); } catch (Exception) { reportErrorCommInternal(Error.INPUT_INVALID, StringTable.Get(-1170990344)); return; }
            System.Nullable<DisplayPromptIcon> displayPromptIcon = null;
            try { displayPromptIcon = (DisplayPromptIcon?) DictionaryHelper2.Get(data, FieldKeys.PromptIcon); } catch (Exception) { reportErrorCommInternal(Error.INPUT_INVALID, FieldKeys.InvalidInputPrefix + StringTable.Get(-1170988880) + FieldKeys.PromptIcon); return; }
            // Converted values overwrite the originals in the caller's dictionary, so after the
            // call it holds the converted types.
            if (DirectMode) {
                if (displayPromptOption.HasValue) DictionaryHelper2.Put(data, StringTable.Get(-1170990355), DataConverter.Convert(displayPromptOption).Value);
                if (displayPromptIcon.HasValue) DictionaryHelper2.Put(data, FieldKeys.PromptIcon, DataConverter.Convert(displayPromptIcon).Value);
                sessionManager.DisplayPrompt(data);
            }
            else reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170990375));
        }
        
        /// <summary>
        /// Cancels a displayed prompt. Only the direct back end supports it, and BLUETOOTH_SMART is
        /// rejected first.
        /// </summary>
        public void cancelDisplayPrompt() {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170990321), string.Empty, LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.BLUETOOTH_SMART) { reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170990291)); return; }
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            if (IsAudioOrDirectUsb()) reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, StringTable.Get(-1170990281));
            else if (DirectMode) sessionManager.CancelDisplayPrompt();
            else reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170990291));
        }

        /// <summary>
        /// Enables account selection with the caller's dictionary, passed unchanged to
        /// IccChannel.SendHostSettings or sessionManager. The plain back end reports
        /// CMD_NOT_AVAILABLE.
        /// </summary>
        public void enableAccountSelection(System.Collections.Generic.Dictionary<string, object> data) {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170990240), StringTable.Get(-1170983980) + DictionaryHelper2.Describe<string, object>(data), LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.BLUETOOTH_SMART) { reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170981903)); return; }
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            // No keys are checked or converted here, so the receiving back end decides what the
            // dictionary must contain.
            if (IsAudioOrDirectUsb()) IccChannel.SendHostSettings(data);
            else if (DirectMode) sessionManager.EnableAccountSelection(data);
            else reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170981903));
        }

        /// <summary>
        /// Disables account selection. BLUETOOTH_SMART and the plain back end both report
        /// CMD_NOT_AVAILABLE.
        /// </summary>
        public void disableAccountSelection() {
            Logger3.Log(StringTable.Get(-1170981860) + CommandNames.LogPrefix + StringTable.Get(-1170990205), string.Empty, LogCategory.FUNCTION);
            if (!EnsureListenerSet()) return;
            if (!ValidateLinkState()) return;
            if (GetConnectionPhase() == LinkState.BLUETOOTH_SMART) { reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170982884)); return; }
            if (GetConnectionPhase() == LinkState.NONE) { reportErrorCommInternal(Error.COMM_LINK_UNINITIALIZED, string.Empty); return; }            
            // On the audio/USB back end this is sent as IccChannel.QueryHostStatus.
            if (IsAudioOrDirectUsb()) IccChannel.QueryHostStatus();
            else if (DirectMode) sessionManager.DisableAccountSelection();
            else reportErrorCommInternal(Error.CMD_NOT_AVAILABLE, CommandNames.NotAvailablePrefix + StringTable.Get(-1170982884));
        }
    }
}
