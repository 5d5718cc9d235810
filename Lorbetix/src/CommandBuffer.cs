using System.Collections.Generic;

/// <summary>
/// The commands a link has carried since it started, cleared by the facade and PaymentTerminal when
/// a link starts; only Clear is called.
/// </summary>
internal sealed class CommandBuffer : List<byte[]>
{
}
