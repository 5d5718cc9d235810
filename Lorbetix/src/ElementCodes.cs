using System.Collections.Generic;

/// <summary>
/// The data elements a transaction request can ask for. DEFAULT is the only one the code names.
/// </summary>
internal enum DataElement
{
    DEFAULT
}

/// <summary>
/// The tag bytes of each data element (Tags; bxo is the same table). They are hidden strings whose
/// own keys are not in the tree: each comes through StringTable, as hex, with keys from 10001 on.
/// </summary>
internal static class ElementCodes
{
    internal static readonly Dictionary<DataElement, byte[]> Tags = new Dictionary<DataElement, byte[]>
    {
        { DataElement.DEFAULT, MessageCodec.HexToBytes(StringTable.GetString(10001)) }
    };

    internal static readonly Dictionary<DataElement, byte[]> bxo = Tags;
}
