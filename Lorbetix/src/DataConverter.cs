using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Lorbetix.BBDevice.ClassicDesktop;
using Lorbetix.ValsaVel.ClassicDesktop;

/// <summary>
/// Turns the engines' record types into the public ones, and holds the facade's text and hex
/// helpers.
/// </summary>
internal static class DataConverter
{
    #region Engine results to public ones

    /// <summary>
    /// Enums that mirror a public enum carry the same member names, so they convert by name.
    /// </summary>
    internal static T ByName<T>(object value)
    {
        return (T)Enum.Parse(typeof(T), value.ToString());
    }

    internal static CheckCardMode AsShared(almelor.CheckCardMode mode)
    {
        return ByName<CheckCardMode>(mode);
    }

    internal static CheckCardResult AsShared(DataRecord result)
    {
        return ByName<CheckCardResult>(result);
    }

    internal static CheckCardResult AsShared(CardInfo info)
    {
        return info == CardInfo.Inserted ? CheckCardResult.INSERTED_CARD : CheckCardResult.NO_CARD;
    }

    internal static TerminalSettingStatus AsShared(StatusInfo status)
    {
        return ByName<TerminalSettingStatus>(status);
    }

    internal static TerminalSettingStatus AsShared(ReaderStatus status)
    {
        return ByName<TerminalSettingStatus>(status);
    }

    /// <summary>
    /// The reader layer reports a terminal setting it refuses through this code, as the wisepad
    /// engine does with its tag request results: a TLV without tags is an incorrect TLV.
    /// </summary>
    internal static TerminalSettingStatus AsShared(ErrorCode error)
    {
        return error == ErrorCode.INVALID_TLV_FORMAT ? TerminalSettingStatus.TLV_INCORRECT : TerminalSettingStatus.TAG_NOT_ALLOWED_TO_ACCESS;
    }

    internal static Dictionary<string, TerminalSettingStatus> AsShared(Dictionary<string, ErrorCode> data)
    {
        return data.ToDictionary(entry => entry.Key, entry => AsShared(entry.Value));
    }

    /// <summary>
    /// A new map: the ErrorCode values become setting statuses, the other values stay as they are.
    /// </summary>
    internal static Dictionary<string, object> AsShared(Dictionary<string, object> data)
    {
        return ConvertValues<ErrorCode>(data, error => AsShared(error));
    }

    /// <summary>
    /// Copies the map, converting each value of type T and keeping the others.
    /// </summary>
    internal static Dictionary<string, object> ConvertValues<T>(Dictionary<string, object> data, Func<T, object> convert)
    {
        return data.ToDictionary(entry => entry.Key, entry => entry.Value is T ? convert((T)entry.Value) : entry.Value);
    }

    internal static PinEntryResult AsShared(ErrorKind result)
    {
        return ByName<PinEntryResult>(result);
    }

    internal static TransactionResult AsShared(TransactionData result)
    {
        return ByName<TransactionResult>(result);
    }

    internal static TransactionResult AsShared(ReaderInfo info)
    {
        return ByName<TransactionResult>(info);
    }

    internal static PrintResult AsShared(DataBlock result)
    {
        return ByName<PrintResult>(result);
    }

    internal static DisplayPromptResult AsShared(EventPayload payload)
    {
        return ByName<DisplayPromptResult>(payload);
    }

    internal static FunctionKey AsShared(AmountData data)
    {
        return ByName<FunctionKey>(data);
    }

    internal static SessionError AsShared(ResponseData response)
    {
        return ByName<SessionError>(response);
    }

    internal static NfcDetectCardResult AsShared(StatusCode status)
    {
        return ByName<NfcDetectCardResult>(status);
    }

    internal static AccountSelectionResult AsShared(ProgressInfo info)
    {
        return ByName<AccountSelectionResult>(info);
    }

    internal static VASResult AsShared(ConfigData config)
    {
        return ByName<VASResult>(config);
    }

    /// <summary>
    /// The reader layer's error and log kinds as public errors. Kinds with no public error of
    /// their own (the general, server and debug ones) are UNKNOWN.
    /// </summary>
    internal static Error AsShared(LogLevel level)
    {
        switch (level)
        {
            case LogLevel.InvalidInput:
                return Error.INPUT_INVALID;
            case LogLevel.INVALID_FORMAT:
                return Error.INPUT_INVALID_FORMAT;
            case LogLevel.NotConnected:
            case LogLevel.NOT_CONNECTED:
            case LogLevel.NotStarted:
                return Error.COMM_LINK_UNINITIALIZED;
            case LogLevel.DeviceBusy:
            case LogLevel.DEVICE_BUSY:
                return Error.DEVICE_BUSY;
            case LogLevel.CommandNotSupported:
                return Error.CMD_NOT_AVAILABLE;
            case LogLevel.WrongConnectionState:
                return Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE;
            case LogLevel.CommError:
            case LogLevel.Timeout:
                return Error.COMM_ERROR;
            default:
                return Error.UNKNOWN;
        }
    }

    /// <summary>
    /// The key record has no place for the key's location and size, so those stay empty.
    /// </summary>
    internal static CAPK AsShared(CapkRecord entry)
    {
        CAPK capk = new CAPK();
        capk.rid = entry.Rid;
        capk.index = entry.Index;
        capk.exponent = entry.Exponent;
        capk.modulus = entry.Modulus;
        capk.checksum = entry.Checksum;
        return capk;
    }

    #endregion

    #region Wisepad results to public ones

    internal static CheckCardMode FromWisepad(wisepad_pcwd_ver1.CheckCardMode mode)
    {
        return ByName<CheckCardMode>(mode);
    }

    internal static CheckCardResult FromWisepad(CardReadInfo info)
    {
        return ByName<CheckCardResult>(info);
    }

    internal static TransactionResult FromWisepad(TrackRecord record)
    {
        return ByName<TransactionResult>(record);
    }

    internal static PinEntryResult FromWisepad(ChipInfo info)
    {
        return ByName<PinEntryResult>(info);
    }

    internal static PrintResult FromWisepad(EmvRecord record)
    {
        return ByName<PrintResult>(record);
    }

    /// <summary>
    /// A tag request without tags is an incorrect TLV; an unsupported tag is one the terminal does
    /// not allow; the others have a public status of the same name.
    /// </summary>
    internal static TerminalSettingStatus FromWisepad(TransactionRequest request)
    {
        return request == TransactionRequest.NO_TAGS ? TerminalSettingStatus.TLV_INCORRECT : request == TransactionRequest.TAG_NOT_SUPPORTED ? TerminalSettingStatus.TAG_NOT_ALLOWED_TO_ACCESS : ByName<TerminalSettingStatus>(request);
    }

    internal static PhoneEntryResult FromWisepad(PinRecord record)
    {
        return ByName<PhoneEntryResult>(record);
    }

    internal static DisplayText FromWisepad(CardSummary summary)
    {
        return ByName<DisplayText>(summary);
    }

    internal static BatteryStatus FromWisepad(PayloadInfo payload)
    {
        return ByName<BatteryStatus>(payload);
    }

    /// <summary>
    /// An accepted request sounds the success tone, a rejected one the alert tone.
    /// </summary>
    internal static ContactlessStatusTone FromWisepad(ReaderState state)
    {
        return state == ReaderState.ACCEPTED ? ContactlessStatusTone.SUCCESS : ContactlessStatusTone.ALERT;
    }

    /// <summary>
    /// A confirmed authorisation is a session that is OK; the others have a public error of the same
    /// name.
    /// </summary>
    internal static SessionError FromWisepad(AuthRecord record)
    {
        return record == AuthRecord.CONFIRMED ? SessionError.OK : ByName<SessionError>(record);
    }

    /// <summary>
    /// Most device errors have a public error of the same name; the renamed ones are mapped here,
    /// and those with no public counterpart (reset, already started, invalid protocol) are UNKNOWN.
    /// </summary>
    internal static Error FromWisepad(DeviceError error)
    {
        switch (error)
        {
            case DeviceError.FAIL_TO_START_BTV2:
                return Error.FAIL_TO_START_BT;
            case DeviceError.INVALID_FUNCTION_IN_CURRENT_MODE:
                return Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE;
            case DeviceError.INPUT_ZERO_VALUES:
                return Error.INPUT_INVALID;
        }
        return Enum.IsDefined(typeof(Error), error.ToString()) ? ByName<Error>(error) : Error.UNKNOWN;
    }

    internal static CAPK FromWisepad(CapkRecord record)
    {
        return AsShared(record);
    }

    #endregion

    #region Emvswipe results with no public counterpart

    /// <summary>
    /// These engine values map to no public enum, so the facade gets their number.
    /// </summary>
    internal static int Convert(TransactionRecord record)
    {
        return (int)record;
    }

    internal static int Convert(TlvData data)
    {
        return (int)data;
    }

    #endregion

    #region Public values to the engines' types

    internal static almelor.CheckCardMode ToUniversalCheckCardMode(CheckCardMode mode)
    {
        return ByName<almelor.CheckCardMode>(mode);
    }

    internal static almelor.TransactionType2 ToUniversalTransactionType(TransactionType type)
    {
        return ByName<almelor.TransactionType2>(type);
    }

    internal static almelor.LEDMode ToUniversalLedMode(LEDMode mode)
    {
        return ByName<almelor.LEDMode>(mode);
    }

    /// <summary>
    /// The TLV engine takes the public currency characters itself, so this is a copy of the array;
    /// no array gives null.
    /// </summary>
    internal static CurrencyCharacter[] ToCurrencyCharacterInfo(CurrencyCharacter[] characters)
    {
        return characters == null ? null : (CurrencyCharacter[])characters.Clone();
    }

    internal static CurrencyCharacter[] ToUniversalCurrency(CurrencyCharacter[] characters)
    {
        return ToCurrencyCharacterInfo(characters);
    }

    internal static wisepad_pcwd_ver1.CheckCardMode ToWisepadCheckCardMode(CheckCardMode mode)
    {
        return ByName<wisepad_pcwd_ver1.CheckCardMode>(mode);
    }

    internal static wisepad_pcwd_ver1.CheckCardMode Convert(CheckCardMode mode)
    {
        return ToWisepadCheckCardMode(mode);
    }

    /// <summary>
    /// The wisepad engine takes the public transaction type itself.
    /// </summary>
    internal static TransactionType ToWisepadTransactionType(TransactionType type)
    {
        return type;
    }

    internal static TransactionType Convert(TransactionType type)
    {
        return ToWisepadTransactionType(type);
    }

    /// <summary>
    /// The wisepad engine's data elements follow the public currency characters in their order, so
    /// they convert by position. No array gives null, which the engine reads as its default.
    /// </summary>
    internal static DataElement[] ToWisepadCurrencyCharacters(CurrencyCharacter[] characters)
    {
        return characters == null ? null : Array.ConvertAll(characters, character => (DataElement)character);
    }

    internal static DataElement[] Convert(CurrencyCharacter[] characters)
    {
        return ToWisepadCurrencyCharacters(characters);
    }

    internal static DataElement[] toLibraryType(CurrencyCharacter[] characters)
    {
        return ToWisepadCurrencyCharacters(characters);
    }

    internal static wisepad_pcwd_ver1.CardScheme Convert(CardScheme scheme)
    {
        return ByName<wisepad_pcwd_ver1.CardScheme>(scheme);
    }

    internal static almelor.DisplayPromptOption? Convert(DisplayPromptOption? option)
    {
        return option.HasValue ? ByName<almelor.DisplayPromptOption>(option.Value) : (almelor.DisplayPromptOption?)null;
    }

    internal static almelor.DisplayPromptIcon? Convert(DisplayPromptIcon? icon)
    {
        return icon.HasValue ? ByName<almelor.DisplayPromptIcon>(icon.Value) : (almelor.DisplayPromptIcon?)null;
    }

    internal static almelor.AmountInputType toLibraryType(AmountInputType? type)
    {
        return ByName<almelor.AmountInputType>(type.Value);
    }

    internal static almelor.VASTerminalMode toLibraryType(VASTerminalMode mode)
    {
        return ByName<almelor.VASTerminalMode>(mode);
    }

    internal static almelor.ReadNdefRecord toLibraryType(ReadNdefRecord record)
    {
        return ByName<almelor.ReadNdefRecord>(record);
    }

    internal static almelor.EncryptionMethod toLibraryType(EncryptionMethod method)
    {
        return ByName<almelor.EncryptionMethod>(method);
    }

    internal static almelor.EncryptionKeySource toLibraryType(EncryptionKeySource source)
    {
        return ByName<almelor.EncryptionKeySource>(source);
    }

    internal static almelor.EncryptionPaddingMethod toLibraryType(EncryptionPaddingMethod method)
    {
        return ByName<almelor.EncryptionPaddingMethod>(method);
    }

    /// <summary>
    /// The TLV engine encodes the public key usage itself.
    /// </summary>
    internal static EncryptionKeyUsage toLibraryType(EncryptionKeyUsage usage)
    {
        return usage;
    }

    /// <summary>
    /// The seven fields of the public CAPK fill the engines' key record in their order (location,
    /// RID, index, exponent, modulus, checksum, size; the record's key type or hash algorithm,
    /// RID, index, exponent, modulus, checksum, expiry date), as LedMapper fills the emvswipe one.
    /// </summary>
    internal static CapkRecord toLibraryType(CAPK capk)
    {
        CapkRecord record = new CapkRecord();
        record.HashAlgorithm = capk.location;
        record.Rid = capk.rid;
        record.Index = capk.index;
        record.Exponent = capk.exponent;
        record.Modulus = capk.modulus;
        record.Checksum = capk.checksum;
        record.ExpiryDate = capk.size;
        return record;
    }

    /// <summary>
    /// The TLV engine's CAPK update takes the same key record as the wisepad engine.
    /// </summary>
    internal static CapkRecord capkToDictionary(CAPK capk)
    {
        return toLibraryType(capk);
    }

    /// <summary>
    /// The wire form the TLV engine sends for the currency characters, as hex; no array gives
    /// null.
    /// </summary>
    internal static string currencyCharactersToString(CurrencyCharacter[] characters)
    {
        return TlvCodec2.EncodeByType(characters, typeof(CurrencyCharacter[]));
    }

    internal static string CurrencyCharactersToString(CurrencyCharacter[] characters)
    {
        return currencyCharactersToString(characters);
    }

    /// <summary>
    /// The wire form the TLV engine sends for the amount input type, as hex.
    /// </summary>
    internal static string amountInputTypeToString(AmountInputType? type)
    {
        return TlvCodec2.EncodeByType(toLibraryType(type), typeof(almelor.AmountInputType));
    }

    #endregion

    #region Text and hex helpers

    internal static string DictionaryToString<K, V>(Dictionary<K, V> data)
    {
        return DictionaryHelper2.Format(data);
    }

    internal static string FormatDictionary<K, V>(Dictionary<K, V> data)
    {
        return DictionaryHelper2.Format(data);
    }

    internal static string dataToString<K, V>(Dictionary<K, V> data)
    {
        return DictionaryHelper2.Format(data);
    }

    /// <summary>
    /// The key's fields in the public record's order, for the log.
    /// </summary>
    internal static string capkToString(CAPK capk)
    {
        return string.Join(FieldKeys.Separator, new string[] { capk.location, capk.rid, capk.index, capk.exponent, capk.modulus, capk.checksum, capk.size });
    }

    internal static string CapkToString(CAPK capk)
    {
        return capkToString(capk);
    }

    internal static string CapkListToString(List<CAPK> capks)
    {
        return string.Join(Environment.NewLine, capks.Select(capkToString));
    }

    /// <summary>
    /// One TLV field from a value and its tag, or null when the value does not fit the tag.
    /// </summary>
    internal static string BuildTlv(object value, string tag)
    {
        return TlvCodec2.EncodeField(value, tag);
    }

    internal static string EncodeField(object value, string tag)
    {
        return BuildTlv(value, tag);
    }

    internal static bool IsNotEmpty(string text)
    {
        return TlvCodec2.HasValue(text);
    }

    internal static bool HasContent(string text)
    {
        return TlvCodec2.HasValue(text);
    }

    internal static bool HasValue(string text)
    {
        return TlvCodec2.HasValue(text);
    }

    internal static bool IsHexString(string text)
    {
        return TlvCodec2.IsValidHex(text);
    }

    /// <summary>
    /// The engines read the AID index as hex.
    /// </summary>
    internal static bool isValidAppIndex(string appIndex)
    {
        return TlvCodec2.IsValidHex(appIndex);
    }

    internal static byte[] HexToBytes(string hex)
    {
        return TlvCodec2.HexStringToBytes(hex);
    }

    internal static string ToHex(byte[] data)
    {
        return TlvCodec2.BytesToHex(data);
    }

    internal static string Convert(byte[] data)
    {
        return TlvCodec2.BytesToHex(data);
    }

    internal static string ToHex(byte value)
    {
        return TlvCodec2.ByteToHexString(value);
    }

    internal static string ByteToHex(byte value)
    {
        return TlvCodec2.ByteToHexString(value);
    }

    /// <summary>
    /// A TLV length, in the engine's BER form.
    /// </summary>
    internal static string IntToHex(int length)
    {
        return TlvCodec2.EncodeLength(length);
    }

    internal static string ToHex(int length)
    {
        return TlvCodec2.EncodeLength(length);
    }

    internal static string HexToText(string hex)
    {
        return TlvCodec2.HexToUtf8String(hex);
    }

    /// <summary>
    /// A run of tags, as hex, split into the single tags.
    /// </summary>
    internal static List<string> SplitList(string tags)
    {
        return TlvCodec2.SplitTlvList(tags);
    }

    /// <summary>
    /// The image as the bytes of a BMP file, in hex.
    /// </summary>
    internal static string BitmapToHex(Bitmap bitmap)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            bitmap.Save(stream, ImageFormat.Bmp);
            return TlvCodec2.BytesToHex(stream.ToArray());
        }
    }

    #endregion
}
