/*
 * Turns log levels into fixed-width labels and integer settings into levels, and routes every
 * logging call through one Log method that builds the final text and hands it, with its level, to
 * OscarEventLog.LogMsg. The level-specific helpers only pick a LogLevel and forward their
 * arguments; Log then chooses among an exception-only, a message-only and a combined layout.
 * Formatting errors are caught and reported back through LogError, so a bad template or argument
 * list produces an Error entry instead of escaping from a logging call.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Data.OscarClient
{
    /// <summary>
    /// LogLevel 扩展方法
    /// </summary>
    internal static class LogExtensions
    {
        /// <summary>
        /// Every label is padded to the eleven characters of "Information" so levels line up in a
        /// column; None and any undefined enum value both give eleven spaces.
        /// </summary>
        public static string ToLogLevelString(this LogLevel logLevel) => logLevel switch
        {
            LogLevel.Information => LogLevelInformation,
            LogLevel.Warning => LogLevelWarning,
            LogLevel.Error => LogLevelError,
            LogLevel.Critical => LogLevelCritical,
            LogLevel.SQL => LogLevelSQL,
            LogLevel.Debug => LogLevelDebug,
            LogLevel.Trace => LogLevelTrace,
            LogLevel.None => LogLevelDefault,
            _ => LogLevelDefault,
        };

        /// <summary>
        /// Maps a numeric setting where a higher number means more verbose output: 0 is None, 1 is
        /// Critical, and so on up to 7 for Trace. Anything outside 0..7, such as 9 or -1, falls
        /// back to None.
        /// </summary>
        public static LogLevel IntToLogLevel(this int loglevel) => loglevel switch
        {
            0 => LogLevel.None,
            1 => LogLevel.Critical,
            2 => LogLevel.Error,
            3 => LogLevel.Warning,
            4 => LogLevel.Information,
            5 => LogLevel.SQL,
            6 => LogLevel.Debug,
            7 => LogLevel.Trace,
            _ => LogLevel.None,
        };

        private const string LogLevelInformation = "Information";
        private const string LogLevelWarning =     "Warning    ";
        private const string LogLevelError =       "Error      ";
        private const string LogLevelCritical =    "Critical   ";
        private const string LogLevelSQL =         "SQL        ";
        private const string LogLevelDebug =       "Debug      ";
        private const string LogLevelTrace =       "Trace      ";
        private const string LogLevelDefault =     "           ";
    }

    /// <summary>
    /// OscarLogger 核心实现
    /// </summary>
    internal static class OscarLogger
    {
        /// <summary>
        /// Placeholder 0 is the method taken from Exception.TargetSite, and placeholder 1 is the
        /// full Exception.ToString text, stack trace included.
        /// </summary>
        private const string LogExceptionFormat = "An exception was found in the method '{0}'. Details:  {1}.";
        /// <summary>
        /// Same layout as above, prefixed with the caller's message, already formatted, as
        /// placeholder 0.
        /// </summary>
        private const string LogExceptionMsgFormat = "{0}, And an exception was found in the method '{1}'. Details:  {2}.";

        public static void Log(LogLevel logLevel, string message, params object[] args)
            => Log(logLevel, null, message, args);

        public static void Log(LogLevel logLevel, Exception exception, string message, params object[] args)
        {
            // There is nothing to write when both the text and the exception are missing; a
            // whitespace-only message counts as missing.
            if (message.IsNullOrWhiteSpace() && exception is null) return;
            // Any failure while building or writing the entry is logged as a plain Error message
            // of the exception text. That call has no args, so it does not go through
            // string.Format again.
            try
            {
                // With an exception but no text, a null TargetSite is shown as "unknown".
                if (message.IsNullOrWhiteSpace() && exception != null)
                {
                    string methodname = exception.TargetSite?.ToString();
                    string details = exception.ToString();
                    OscarEventLog.LogMsg(string.Format(LogExceptionFormat, methodname ?? "unknown", details ?? "unknown"), logLevel);
                    return;
                }

                if (!message.IsNullOrWhiteSpace() && exception is null)
                {
                    // The template is run through string.Format only when arguments are given, so
                    // a plain message that contains braces is logged unchanged.
                    if (args != null && args.Length > 0)
                    {
                        // If the template and the arguments don't match, the FormatException is
                        // logged at Error level with the raw template as its argument, and the
                        // original message is dropped.
                        try { OscarEventLog.LogMsg(string.Format(message, args), logLevel); }
                        catch (Exception exf) { LogError(exf, "格式化字符串失败, 字符串信息: {0}", message); }
                    }
                    else OscarEventLog.LogMsg(message, logLevel);
                    return;
                }

                // Reached only when there is both a message and an exception. The message is
                // formatted first and then wrapped in LogExceptionMsgFormat; a format failure here
                // is not caught locally and ends in the outer catch.
                if (!message.IsNullOrWhiteSpace())
                {
                    string methodname = exception.TargetSite?.ToString();
                    string details = exception.ToString();
                    if (args != null && args.Length > 0)
                    {
                        string str = string.Format(message, args);
                        OscarEventLog.LogMsg(string.Format(LogExceptionMsgFormat, str, methodname ?? "unknown", details ?? "unknown"), logLevel);
                    }
                    else OscarEventLog.LogMsg(string.Format(LogExceptionMsgFormat, message, methodname ?? "unknown", details ?? "unknown"), logLevel);
                }
            }
            catch (Exception exc) { LogError(exc.ToString()); }
        }

        /// <summary>
        /// log Error loglevel
        /// </summary>
        public static void LogError(Exception exception, string message = null, params object[] args)
            => Log(LogLevel.Error, exception, message, args);

        /// <summary>
        /// log Error loglevel
        /// </summary>
        public static void LogError(string message, params object[] args)
            => Log(LogLevel.Error, message, args);

        /// <summary>
        /// log Warning loglevel
        /// </summary>
        public static void LogWarning(Exception exception, string message = null, params object[] args)
            => Log(LogLevel.Warning, exception, message, args);

        /// <summary>
        /// log Warning loglevel
        /// </summary>
        public static void LogWarning(string message, params object[] args)
            => Log(LogLevel.Warning, message, args);

        /// <summary>
        /// log Critical loglevel
        /// </summary>
        public static void LogCritical(Exception exception, string message = null, params object[] args)
            => Log(LogLevel.Critical, exception, message, args);

        /// <summary>
        /// Like the other helpers, this one only fixes the level and forwards; see Log for how
        /// message, exception and args combine.
        /// </summary>
        public static void LogCritical(string message, params object[] args)
            => Log(LogLevel.Critical, message, args);

        public static void LogInformation(Exception exception, string message = null, params object[] args)
            => Log(LogLevel.Information, exception, message, args);

        public static void LogInformation(string message, params object[] args)
            => Log(LogLevel.Information, message, args);

        public static void LogTrace(Exception exception, string message = null, params object[] args)
            => Log(LogLevel.Trace, exception, message, args);

        public static void LogTrace(string message, params object[] args)
            => Log(LogLevel.Trace, message, args);

        public static void LogDebug(Exception exception, string message = null, params object[] args)
            => Log(LogLevel.Debug, exception, message, args);

        public static void LogDebug(string message, params object[] args)
            => Log(LogLevel.Debug, message, args);

        /// <summary>
        /// Protocol messages are written at Trace level, since there is no separate protocol level.
        /// </summary>
        public static void LogProtocol(Exception exception, string message = null, params object[] args)
            => Log(LogLevel.Trace, exception, message, args);

        public static void LogProtocol(string message, params object[] args)
            => Log(LogLevel.Trace, message, args);

        public static void LogSQL(Exception exception, string message = null, params object[] args)
            => Log(LogLevel.SQL, exception, message, args);

        public static void LogSQL(string message, params object[] args)
            => Log(LogLevel.SQL, message, args);
    }
}
