/// <summary>
/// A reader command kind. The members are those its callers use.
/// </summary>
internal enum CommandType
{
    Type1,
    Type2,
    Type3,
    Type4,
    Type5,
    Type6,
    Type7,
    Type8,
    Type9,
    Type10,
    Type11,
    Type12,
    Type13
}
