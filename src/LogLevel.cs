namespace System.Data.OscarClient
{
    /// <summary>
    /// The log levels, from the least to the most detailed. A message is written when its level is
    /// at or below the configured one; <see cref="None"/> writes nothing.
    /// </summary>
    public enum LogLevel
    {
        None = 0,
        Critical = 1,
        Error = 2,
        Warning = 3,
        Information = 4,
        SQL = 5,
        Debug = 6,
        Trace = 7
    }
}
