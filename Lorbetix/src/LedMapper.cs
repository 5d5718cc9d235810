using System;
using System.Collections.Generic;
using System.Linq;
using Lorbetix.BBDevice.ClassicDesktop;
using Lorbetix.ValsaVel.ClassicDesktop;
using CurrencyModeCode = Lorbetix.ValsaVel.ClassicDesktop.TransactionType;
using TextSlots = CardData;

/// <summary>
/// Maps between the emvswipe engine's types and the public ones.
/// </summary>
internal static class LedMapper
{
    #region Engine results to public ones

    internal static CheckCardMode Convert(emvswipeapi_pcwd.CheckCardMode mode)
    {
        return DataConverter.ByName<CheckCardMode>(mode);
    }

    internal static TransactionResult Convert(ReaderEvent result)
    {
        return DataConverter.ByName<TransactionResult>(result);
    }

    internal static CheckCardResult Convert(ReaderData result)
    {
        return DataConverter.ByName<CheckCardResult>(result);
    }

    internal static TerminalSettingStatus Convert(ResultItem status)
    {
        return DataConverter.ByName<TerminalSettingStatus>(status);
    }

    internal static Dictionary<string, TerminalSettingStatus> Convert(Dictionary<string, ResultItem> data)
    {
        // The keys come from a dictionary and are therefore unique, so ToDictionary cannot hit a
        // duplicate key. A null map throws ArgumentNullException from LINQ.
        return data.ToDictionary(entry => entry.Key, entry => Convert(entry.Value));
    }

    /// <summary>
    /// A new map: the ResultItem values become setting statuses, the other values stay as they are.
    /// </summary>
    internal static Dictionary<string, object> Convert(Dictionary<string, object> data)
    {
        return DataConverter.ConvertValues<ResultItem>(data, status => Convert(status));
    }

    internal static PinEntryResult Convert(ParamSet result)
    {
        return DataConverter.ByName<PinEntryResult>(result);
    }

    /// <summary>
    /// The engine's errors as public errors; those with no public error of their own are UNKNOWN.
    /// </summary>
    internal static Error Convert(CardData2 error)
    {
        // Several engine errors share one public error, so this mapping cannot be inverted. For
        // example, a COMM_ERROR may come from either a failed command or a timeout.
        switch (error)
        {
            case CardData2.CommandNotAvailable:
                return Error.CMD_NOT_AVAILABLE;
            case CardData2.InputInvalid:
            case CardData2.InputConflict:
                return Error.INPUT_INVALID;
            case CardData2.InputOutOfRange:
                return Error.INPUT_OUT_OF_RANGE;
            case CardData2.InputInvalidFormat:
                return Error.INPUT_INVALID_FORMAT;
            case CardData2.NotConnected:
                return Error.COMM_LINK_UNINITIALIZED;
            case CardData2.WrongConnectionMode:
                return Error.INVALID_FUNCTION_IN_CURRENT_CONNECTION_MODE;
            case CardData2.DeviceBusy:
                return Error.DEVICE_BUSY;
            case CardData2.CommandFailed:
            case CardData2.Timeout:
                return Error.COMM_ERROR;
            default:
                return Error.UNKNOWN;
        }
    }

    /// <summary>
    /// The session's key record holds the public record's seven fields in its order.
    /// </summary>
    internal static CAPK Convert(TextSlots slots)
    {
        // Must stay the mirror of toNativeType(CAPK). A field moved in one method and not in the
        // other swaps values on a round trip.
        CAPK capk = new CAPK();
        capk.location = slots.DataField01;
        capk.rid = slots.DataField02;
        capk.index = slots.DataField03;
        capk.exponent = slots.DataField04;
        capk.modulus = slots.DataField05;
        capk.checksum = slots.DataField06;
        capk.size = slots.DataField07;
        return capk;
    }

    /// <summary>
    /// These engine values map to no public enum, so the facade gets their number.
    /// </summary>
    internal static int Convert(TransactionArgs error)
    {
        // The facade gets the engine enum's underlying value, so renumbering that enum changes
        // what callers receive.
        return (int)error;
    }

    internal static int Convert(EmvRecord2 status)
    {
        return (int)status;
    }

    internal static int Convert(SlotIndex result)
    {
        return (int)result;
    }

    internal static int Convert(EventData data)
    {
        return (int)data;
    }

    internal static int Convert(ConfigRecord record)
    {
        return (int)record;
    }

    internal static int Convert(KeyInfo info)
    {
        return (int)info;
    }

    #endregion

    #region Public values to the engine's types

    internal static emvswipeapi_pcwd.CheckCardMode ToEmvCheckCardMode(CheckCardMode mode)
    {
        return DataConverter.ByName<emvswipeapi_pcwd.CheckCardMode>(mode);
    }

    internal static emvswipeapi_pcwd.CheckCardMode Map(CheckCardMode mode)
    {
        // Map and ToEmvCheckCardMode always return the same value, so callers may use either one.
        return ToEmvCheckCardMode(mode);
    }

    /// <summary>
    /// The engine takes the public transaction type itself.
    /// </summary>
    internal static CurrencyModeCode ToEmvTransactionType(TransactionType type)
    {
        // CurrencyModeCode is a using alias for this same type, so the value is returned
        // unchanged.
        return type;
    }

    internal static CurrencyModeCode Map(TransactionType type)
    {
        return ToEmvTransactionType(type);
    }

    internal static emvswipeapi_pcwd.EmvOption Map(EmvOption option)
    {
        return DataConverter.ByName<emvswipeapi_pcwd.EmvOption>(option);
    }

    internal static LedState ToLedState(LEDMode mode)
    {
        return DataConverter.ByName<LedState>(mode);
    }

    internal static NativeVasTerminalMode toNativeType(VASTerminalMode mode)
    {
        return DataConverter.ByName<NativeVasTerminalMode>(mode);
    }

    internal static HostOptionType toNativeType(ReadNdefRecord record)
    {
        return DataConverter.ByName<HostOptionType>(record);
    }

    internal static PromptOption toNativeType(EncryptionMethod method)
    {
        return DataConverter.ByName<PromptOption>(method);
    }

    internal static PromptStyle toNativeType(EncryptionKeySource source)
    {
        return DataConverter.ByName<PromptStyle>(source);
    }

    internal static PromptSize toNativeType(EncryptionPaddingMethod method)
    {
        return DataConverter.ByName<PromptSize>(method);
    }

    internal static PromptTone toNativeType(EncryptionKeyUsage usage)
    {
        return DataConverter.ByName<PromptTone>(usage);
    }

    /// <summary>
    /// The session's key record, filled in the public record's order.
    /// </summary>
    internal static TextSlots toNativeType(CAPK capk)
    {
        // Keep this field order identical to Convert(TextSlots). The seven slots hold the same
        // fields in the same positions in both directions.
        TextSlots slots = new TextSlots();
        slots.DataField01 = capk.location;
        slots.DataField02 = capk.rid;
        slots.DataField03 = capk.index;
        slots.DataField04 = capk.exponent;
        slots.DataField05 = capk.modulus;
        slots.DataField06 = capk.checksum;
        slots.DataField07 = capk.size;
        return slots;
    }

    #endregion
}
