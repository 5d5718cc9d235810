using System;
using System.Collections.Generic;
using Lorbetix.ValsaVel.ClassicDesktop;

/// <summary>
/// The reader's code for each currency character: CurrencyCharacterCodes for the currency-characters field, CurrencySymbolCodes for
/// the 3-byte currency symbol field. The device's codes are not in the tree; until they are, each
/// character stands for its position in CurrencyCharacter.
/// </summary>
internal static class ByteTables
{
    internal static readonly Dictionary<CurrencyCharacter, byte> CurrencyCharacterCodes = ByPosition();
    internal static readonly Dictionary<CurrencyCharacter, byte> CurrencySymbolCodes = ByPosition();

    private static Dictionary<CurrencyCharacter, byte> ByPosition()
    {
        Dictionary<CurrencyCharacter, byte> table = new Dictionary<CurrencyCharacter, byte>();
        foreach (CurrencyCharacter character in Enum.GetValues(typeof(CurrencyCharacter)))
        {
            table[character] = (byte)character;
        }
        return table;
    }
}
