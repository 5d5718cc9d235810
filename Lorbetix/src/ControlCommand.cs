/// <summary>
/// A control command. The members are those its callers use.
/// </summary>
internal enum ControlCommand
{
    Unsupported1,
    Unsupported2
}
