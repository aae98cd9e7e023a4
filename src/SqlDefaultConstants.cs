/*
 * Default logging settings as mutable statics: level None, a "logs" folder under the application
 * base directory, file name, extension and size limits.
 */
using System.IO;

namespace System.Data.OscarClient
{
    internal static class SqlDefaultConstants
    {
        internal static LogLevel LOG_LEVEL = LogLevel.None;
        internal static string LOG_DIR = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
        internal static string LOG_FILENAME = "oscar_log";
        internal static string LOG_FILE_EXTNAME = "txt";
        internal static ulong LOG_FILE_MAXSIZE = 100000;
        internal static uint LOG_FLUSH_MAXSIZE = 100;
    }
}
