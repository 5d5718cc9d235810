using System;
using ConnectionMode = LinkState;
using CurrencyModeCode = Lorbetix.ValsaVel.ClassicDesktop.TransactionType;
using TextSlots = CardData;

/// <summary>
/// DeviceController's conversions: from the types it takes to the session's (DeviceSession2) and
/// the host engine's (AudioHost), and from their states to its ConnectionMode. Enums with the same
/// members convert by name; those that follow the same public enum, by position.
/// </summary>
internal static class Converter
{
    /// <summary>An open host link is DeviceController's host (Bluetooth) session.</summary>
    internal static ConnectionMode Convert(ConnectionState state)
    {
        return state == ConnectionState.Connected ? ConnectionMode.Bluetooth : ConnectionMode.None;
    }

    /// <summary>The session is Connected on the audio jack, in Session while its USB session runs.</summary>
    internal static ConnectionMode Convert(ResultCode2 state)
    {
        return state == ResultCode2.Connected ? ConnectionMode.Audio : state == ResultCode2.Session ? ConnectionMode.Bluetooth : ConnectionMode.None;
    }

    /// <summary>The key's location and size go where DataConverter.toLibraryType puts them.</summary>
    internal static CapkRecord Convert(TextSlots slots)
    {
        return new CapkRecord { HashAlgorithm = slots.DataField01, Rid = slots.DataField02, Index = slots.DataField03, Exponent = slots.DataField04, Modulus = slots.DataField05, Checksum = slots.DataField06, ExpiryDate = slots.DataField07 };
    }

    internal static almelor.TransactionType2 ToTransactionType(CurrencyModeCode type)
    {
        return DataConverter.ByName<almelor.TransactionType2>(type);
    }

    /// <summary>
    /// The session's key-block mode for a transaction type: each mode stands for the type's code
    /// byte (goods 4, services 8, cashback 2 with both amounts, inquiry 6 with none, transfer 0x10,
    /// payment 0x12, refund 0x14, cash 0x17). Void and reversal have no mode, so their key block
    /// carries no fields.
    /// </summary>
    internal static CryptoMode Convert(CurrencyModeCode type)
    {
        switch (type)
        {
            case CurrencyModeCode.GOODS:
                return CryptoMode.Single04;
            case CurrencyModeCode.SERVICES:
                return CryptoMode.Single08;
            case CurrencyModeCode.CASHBACK:
                return CryptoMode.Dual;
            case CurrencyModeCode.INQUIRY:
                return CryptoMode.None;
            case CurrencyModeCode.TRANSFER:
                return CryptoMode.Single10;
            case CurrencyModeCode.PAYMENT:
                return CryptoMode.Single12;
            case CurrencyModeCode.REFUND:
                return CryptoMode.Single14;
            case CurrencyModeCode.CASH:
                return CryptoMode.Single17;
            default:
                return (CryptoMode)(-1);
        }
    }

    internal static almelor.CheckCardMode Convert(emvswipeapi_pcwd.CheckCardMode mode)
    {
        return DataConverter.ByName<almelor.CheckCardMode>(mode);
    }

    internal static almelor.EncryptionMethod Convert(PromptOption option)
    {
        return DataConverter.ByName<almelor.EncryptionMethod>(option);
    }

    internal static almelor.EncryptionKeySource Convert(PromptStyle style)
    {
        return DataConverter.ByName<almelor.EncryptionKeySource>(style);
    }

    internal static almelor.EncryptionPaddingMethod Convert(PromptSize size)
    {
        return DataConverter.ByName<almelor.EncryptionPaddingMethod>(size);
    }

    internal static Lorbetix.ValsaVel.ClassicDesktop.EncryptionKeyUsage Convert(PromptTone tone)
    {
        return DataConverter.ByName<Lorbetix.ValsaVel.ClassicDesktop.EncryptionKeyUsage>(tone);
    }

    /// <summary>Start is the session's primary mode, start with forced online its secondary one.</summary>
    internal static RfMode Convert(emvswipeapi_pcwd.EmvOption option)
    {
        return option == emvswipeapi_pcwd.EmvOption.START ? RfMode.Primary : RfMode.Secondary;
    }

    internal static almelor.EmvOption ToHostEmvOption(emvswipeapi_pcwd.EmvOption option)
    {
        return DataConverter.ByName<almelor.EmvOption>(option);
    }

    internal static Lorbetix.ValsaVel.ClassicDesktop.CurrencyCharacter[] ToTagArray(TagEntry[] tags)
    {
        return Array.ConvertAll(tags, tag => (Lorbetix.ValsaVel.ClassicDesktop.CurrencyCharacter)tag);
    }

    internal static BeepMode Convert(BeepSetting setting)
    {
        return (BeepMode)setting;
    }

    internal static almelor.VASTerminalMode Convert(NativeVasTerminalMode mode)
    {
        return DataConverter.ByName<almelor.VASTerminalMode>(mode);
    }

    internal static almelor.ReadNdefRecord Convert(HostOptionType option)
    {
        return DataConverter.ByName<almelor.ReadNdefRecord>(option);
    }

    internal static almelor.LEDMode Convert(LedState state)
    {
        return DataConverter.ByName<almelor.LEDMode>(state);
    }
}
