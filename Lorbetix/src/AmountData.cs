/// <summary>
/// The function key the engine reports; the members follow the public FunctionKey in its order.
/// </summary>
internal enum AmountData
{
    F1,
    F2,
    F3,
    F4
}
