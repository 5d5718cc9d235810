using System.Collections.Generic;

/// <summary>
/// The caller's session information, kept as its own copy of the key/value pairs.
/// </summary>
internal sealed class ParameterMap : Dictionary<string, string>
{
    internal ParameterMap(Dictionary<string, string> values) : base(values)
    {
    }
}
