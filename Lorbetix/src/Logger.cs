/*
 * Appends timestamped messages to a file in the temp directory, only after SetLoggingEnabled(true)
 * sets the shared static flag, which starts false; any exception while writing is swallowed and
 * the message dropped.
 */
using System;
using System.IO;

internal sealed class Logger
{
    public Logger()
    {
    }

    private static bool _loggingEnabled = false;
    private static string _logFilePath = string.Concat(System.IO.Path.GetTempPath(), "privateOfflineLog.txt");
    internal static void SetLoggingEnabled(bool enabled) {
        _loggingEnabled = enabled;
    }
    internal static void WriteLog(string message) {
        try
        {
            if (_loggingEnabled && !_logFilePath.Equals(string.Empty))
            {
                if (!File.Exists(_logFilePath))
                {
                    File.Create(_logFilePath).Dispose();
                }
                // Opening the writer per call holds no file handle between messages, and each line
                // is written out before returning.
                using (StreamWriter myStreamWriter = File.AppendText(_logFilePath))
                {
                    myStreamWriter.WriteLine("date:" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss", new System.Globalization.CultureInfo("en-US")) + " message:" + message);
                    myStreamWriter.Flush();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    internal static void WriteDebug(string message) {
    }
}
