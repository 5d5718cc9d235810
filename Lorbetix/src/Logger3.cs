/// <summary>
/// The facade's log: one tagged line per call.
/// </summary>
internal static class Logger3
{
    /// <summary>
    /// Writes the category, the tag (class and method) and the message as one line through
    /// Logger.WriteLog, so nothing is written while logging is off.
    /// </summary>
    internal static void Log(string tag, string message, LogCategory category)
    {
        Logger.WriteLog(string.Concat(category, " ", tag, " ", message));
    }

    internal static void Write(string tag, string message, LogCategory category)
    {
        Log(tag, message, category);
    }

    internal static void Trace(string tag, string message, LogCategory category)
    {
        Log(tag, message, category);
    }

    internal static void debug(string tag, string message, LogCategory category)
    {
        Log(tag, message, category);
    }

    internal static void LogTagged(string tag, string message, LogCategory category)
    {
        Log(tag, message, category);
    }

    /// <summary>
    /// Writes the value's text as one line.
    /// </summary>
    internal static void Trace(object value)
    {
        Logger.WriteLog(System.Convert.ToString(value));
    }
}
