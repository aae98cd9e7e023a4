/*
 * Leveled, asynchronous file logging for the client. LogMsg checks a message against the
 * configured level, formats it as a tab-separated line with a timestamp and thread id, re-encodes
 * it when needed, and pushes it onto a shared concurrent queue. InitialLogConfiguration runs under
 * a lock and takes effect once. It sets the level, encoding, directory, file name parts and size
 * limit, and when logging is on it queues a single worker onto the thread pool. The worker drains
 * the queue into one file per calendar day, keeps the previous day's writer open for late records,
 * and moves to the next numbered file once a file's line count passes the limit.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;

namespace System.Data.OscarClient
{
    /// <summary>
    /// Oscar Log
    /// </summary>
    internal static partial class OscarEventLog
    {
        /// <summary>
        /// Log Level
        /// </summary> 
        public static LogLevel Level
        {
            get => _logLevel;
            set => _logLevel = value;
        }

        /// <summary>
        /// Record Message
        /// </summary>
        /// <param name="message">logging message</param>
        /// <param name="msglevel">could you output this message</param>
        internal static void LogMsg(string message, LogLevel msglevel)
        {
            // A message passes when its level is at or below the configured one, so raising Level
            // admits more kinds of message; the Enabled checks below rely on the same ordering.
            if (msglevel <= _logLevel)
            {
                DateTime current = DateTime.Now;
                // Millisecond timestamp for the text; the DateTime itself also travels in the
                // record so the worker can route the line to the file for its day.
                string date = current.ToString("yyyy-MM-dd HH:mm:ss.fff");
                // Fields are timestamp, five-digit thread id, level text and message, separated by
                // tabs.
                string msg = $"{date}\t{CurrentThreadId}\t{msglevel.ToLogLevelString()}\t{message}";

                // Encoding defines no == operator of its own, so this tests for the shared
                // Encoding.UTF8 instance; any other encoding object, even another UTF-8 one, takes
                // the conversion path.
                if(_logEncoding== Encoding.UTF8)
                {
                    var logRecord= new LogRecord(current, msg);
                    EnqueueLogRecord(logRecord);
                }
                else
                {
                    // Round-trips the line through the log encoding, so characters it cannot
                    // represent are replaced before the writer sees them; an empty line comes back
                    // as null.
                    var recordMsg= EncodingConvert(msg);
                    var logRecord = new LogRecord(current,recordMsg);
                    EnqueueLogRecord(logRecord);
                }
            }
        }

        /// <summary>
        /// to output log 
        /// </summary>
        /// <remarks>
        /// ×÷ÓÃÒå²»´ó£¬¿ÉÒÔ²»¼ÇÂ¼
        /// </remarks>
        internal static void LogIndexerGet(LogLevel msglevel, string ClassName, object IndexerParam)
        {
        }

        /// <summary>
        /// to output log
        /// </summary>
        /// <remarks>
        /// ×÷ÓÃÒå²»´ó£¬¿ÉÒÔ²»¼ÇÂ¼
        /// </remarks>
        internal static void LogIndexerSet(LogLevel msglevel, string ClassName, object IndexerParam, object value)
        {
        }

        /// <summary>
        /// to output log
        /// </summary>
        /// <remarks>
        /// ×÷ÓÃÒå²»´ó£¬¿ÉÒÔ²»¼ÇÂ¼
        /// </remarks>
        internal static void LogPropertyGet(LogLevel msglevel, string ClassName, string PropertyName)
        {
        }

        /// <summary>
        /// to output log
        /// </summary>
        /// <remarks>
        /// ×÷ÓÃÒå²»´ó£¬¿ÉÒÔ²»¼ÇÂ¼
        /// </remarks>
        internal static void LogPropertySet(LogLevel msglevel, string ClassName, string PropertyName, object value)
        {
        }

        /// <summary>
        /// to output log
        /// </summary>
        /// <remarks>
        /// ×÷ÓÃÒå²»´ó£¬¿ÉÒÔ²»¼ÇÂ¼
        /// </remarks>
        internal static void LogMethodEnter(LogLevel msglevel, string ClassName, string MethodName)
        {
        }

        internal static void LogMethodEnterNewNet(LogLevel msglevel, string objectName, string objectValue)
        {
        }

        /// <summary>
        /// to output log
        /// </summary>
        /// <remarks>
        /// ×÷ÓÃÒå²»´ó£¬¿ÉÒÔ²»¼ÇÂ¼
        /// </remarks>
        internal static void LogMethodEnter(LogLevel msglevel, string ClassName, string MethodName, object MethodParameter)
        {
        }

        /// <summary>
        /// to output log
        /// </summary>
        /// <remarks>
        /// ×÷ÓÃÒå²»´ó£¬¿ÉÒÔ²»¼ÇÂ¼
        /// </remarks>
        internal static void LogMethodEnter(LogLevel msglevel, string ClassName, string MethodName,
                                           object MethodParameter1, object MethodParameter2)
        {
        }

        /// <summary>
        /// to output log
        /// </summary>
        /// <remarks>
        /// ×÷ÓÃÒå²»´ó£¬¿ÉÒÔ²»¼ÇÂ¼
        /// </remarks>
        internal static void LogMethodEnter(LogLevel msglevel, string ClassName, string MethodName,
                                            object MethodParameter1, object MethodParameter2,
                                            object MethodParameter3)
        {
        }

        /// <summary>
        /// to output log
        /// </summary>
        /// <remarks>
        /// ×÷ÓÃÒå²»´ó£¬¿ÉÒÔ²»¼ÇÂ¼
        /// </remarks>
        internal static void LogMethodEnter(LogLevel msglevel, string ClassName, string MethodName,
                                            params object[] MethodParameters)
        {
        }

        /// <summary>
        /// whether protocol messages are logged
        /// </summary>
        public static bool LogProtocolEnabled()
        {
            // Protocol tracing needs the configured level to reach Trace; callers test this before
            // building costly trace text.
            return _logLevel >= LogLevel.Trace;
        }

        /// <summary>
        /// whether SQL statements are logged
        /// </summary>
        public static bool LogSqlEnabled()
        {
            return _logLevel >= LogLevel.SQL;
        }

        /// <summary>
        /// whether debug messages are logged
        /// </summary>
        public static bool LogDebugEnabled()
        {
            return _logLevel >= LogLevel.Debug;
        }
    }


    /// <summary>
    /// extentions of Oscar Log
    /// </summary>
    internal static partial class OscarEventLog
    {
        /// <summary>
        /// Guards InitialLogConfiguration so concurrent callers configure the log and start the
        /// worker at most once.
        /// </summary>
        private static readonly object log_lock = new object();
        /// <summary>
        /// Set once configuration has been applied; the worker loop also runs only while this stays
        /// true.
        /// </summary>
        private static bool _initialized = false;
        private static LogLevel _logLevel = SqlDefaultConstants.LOG_LEVEL;
        private static string _logDir = SqlDefaultConstants.LOG_DIR;
        private static string _logFileName = SqlDefaultConstants.LOG_FILENAME;
        private static string _logExt = SqlDefaultConstants.LOG_FILE_EXTNAME;
        /// <summary>
        /// Name, date as yyyyMMdd, two-digit file number and extension; for example log, 3 and txt
        /// give log_&lt;yyyyMMdd&gt;_03.txt.
        /// </summary>
        private const string LOG_FULL_FILENAME_FORMAT = "{0}_{1}_{2}.{3}";
        /// <summary>
        /// Compared with the count of lines written to the current file, not with bytes.
        /// </summary>
        private static ulong _logFileMaxSize = (ulong)SqlDefaultConstants.LOG_FILE_MAXSIZE;
        /// <summary>
        /// Number of lines a writer may hold unflushed before WriteLine forces a flush.
        /// </summary>
        private static uint _logFlushMaxSize = SqlDefaultConstants.LOG_FLUSH_MAXSIZE;
        /// <summary>
        /// Replaced by the connection settings, and also used by every StreamWriter the worker
        /// opens.
        /// </summary>
        private static Encoding _logEncoding = Encoding.Default;
        
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once MemberInitializerValueIgnored
        [ThreadStatic]
        private static string _currentThreadId= null;

        /// <summary>
        /// Cached per thread through the ThreadStatic field, so the id string is formatted once per
        /// thread; for example, managed thread 7 yields 00007.
        /// </summary>
        private static string CurrentThreadId
        {
            get 
            {
                var crtThreadId = _currentThreadId;
                if(crtThreadId== null)
                {
                    crtThreadId = Thread.CurrentThread.ManagedThreadId.ToString("D5");
                    _currentThreadId = crtThreadId;
                }
                return crtThreadId;
            }
        }


        /// <summary>
        /// create log output thread
        /// </summary> 
        private static void BackendThreadStart()
        {
            // The worker holds a pool thread for as long as its loop runs; UnsafeQueueUserWorkItem
            // does not flow the caller's execution context to it.
            ThreadPool.UnsafeQueueUserWorkItem(StartLogWriteTask, null);
        }
         

        /// <summary>
        /// output configuration, you could call only once
        /// </summary>
        /// <param name="settings"></param>
        internal static void InitialLogConfiguration(OscarConnectionStringBuilder settings)
        {
            lock (log_lock)
            {
                // Later calls leave the first configuration in place, whatever settings they pass.
                if (_initialized)
                {
                    return;
                }

                // With null settings nothing is set and _initialized stays false, so a later call
                // can still configure the log.
                if (settings != null)
                {
                    // log level
                    _logLevel = LogExtensions.IntToLogLevel(settings.LogLevel);

                    // log encoding
                    _logEncoding= settings.Encoding;

                    // log open state
                    if (_logLevel > LogLevel.None)
                    {
                        // log directory
                        var val = settings.LogDirectoryPath;
                        if (!val.IsNullOrWhiteSpace())
                        {
                            _logDir = val;
                            // The directory is created when missing; a failure here throws out of
                            // the lock before _initialized is set.
                            if (!Directory.Exists(_logDir))
                            {
                                Directory.CreateDirectory(_logDir);
                            }
                        }

                        // log file name
                        val = settings.LogFileName;
                        if (!val.IsNullOrWhiteSpace())
                        {
                            _logFileName = val;
                        }

                        // log ext file name
                        val = settings.LogFileExtensionName;
                        if (!val.IsNullOrWhiteSpace())
                        {
                            _logExt = val;
                        }

                        // log file max size
                        _logFileMaxSize = settings.LogFileMaxSize;

                        // backend thread start
                        BackendThreadStart();
                    }

                    // Set even when the level is None; later calls then return early, so none of
                    // them starts the worker.
                    _initialized = true;
                }

            }
        }

        private static string GetLogFilePath(DateTime date, uint num)
        {
            return Path.Combine(_logDir, string.Format(LOG_FULL_FILENAME_FORMAT, _logFileName, date.ToString("yyyyMMdd"), num.ToString("D2"), _logExt));
        }

        private static string EncodingConvert(string msg)
        {
            if(msg== null)
            {
                return null;
            }

            var inputMsgBytes= Encoding.UTF8.GetBytes(msg);
            // An empty message yields null rather than an empty string, and the writer then emits
            // a blank line.
            if(inputMsgBytes.Length== 0)
            {
                return null;
            }

            // The bytes are converted from UTF-8 to the log encoding and decoded again with it, so
            // the result holds only what that encoding can represent.
            var outputMsgBytes= Encoding.Convert(Encoding.UTF8,_logEncoding, inputMsgBytes);
            return _logEncoding.GetString(outputMsgBytes);

        }

        /// <summary>
        /// Unbounded queue shared by every logging thread and the single worker; records wait here
        /// until the worker dequeues them.
        /// </summary>
        private static readonly ConcurrentQueue<LogRecord> _recordQueues=
            new ConcurrentQueue<LogRecord>();

        private static void EnqueueLogRecord(LogRecord record)
        {
            _recordQueues.Enqueue(record);
        }

        /// <summary>
        /// start log writting task
        /// </summary>
        /// <param name="state"></param>
        private static void StartLogWriteTask(object state)
        {
            // Opens the _01 file for today at once. Both variables start out holding the same
            // writer, so the date comparisons below keep that shared stream from being disposed
            // while still in use.
            var recordWriter_Current = new LogRecordWriter(DateTime.Now.Date);
            var recordWriter_last = recordWriter_Current;

            // Runs as long as logging stays initialized, polling the queue rather than blocking on
            // it.
            while (_initialized)
            {
                var success = _recordQueues.TryDequeue(out var record);
                if (success)
                {
                    // A record from another day needs a different file; the time of day is
                    // ignored.
                    if (!recordWriter_Current.InDate(record.Current))
                    {
                        // A record stamped with the previous day, such as one queued just before
                        // midnight and dequeued after it, goes back to that day's writer by
                        // swapping the two.
                        if (recordWriter_last.InDate(record.Current))
                        {
                            var temp = recordWriter_last;
                            recordWriter_last = recordWriter_Current;
                            recordWriter_Current = temp;
                        }
                        else
                        {
                            // Otherwise the older writer is closed, the current one becomes the
                            // previous-day writer after a flush, and a new writer opens for the
                            // record's date.
                            if (recordWriter_Current.Date != recordWriter_last.Date)
                            {
                                recordWriter_last.Dispose();
                            }

                            recordWriter_last = recordWriter_Current;
                            recordWriter_last.Flush();
                            recordWriter_Current = new LogRecordWriter(record.Current.Date);
                        }
                    }

                    recordWriter_Current.WriteLine(record.Message);
                }
                else
                {
                    // Queue empty: pending lines are pushed to disk and the previous-day writer is
                    // closed once it differs from the current one, then the loop waits 100 ms
                    // before polling again.
                    recordWriter_Current.Flush();
                    if (recordWriter_Current.Date != recordWriter_last.Date)
                    {
                        recordWriter_last.Dispose();
                    }
                    Thread.Sleep(100);
                }
            }

            // Reached once _initialized turns false; both writers are flushed and closed.
            recordWriter_last.Dispose();
            recordWriter_Current.Dispose();
        }

        /// <summary>
        /// Unit of work in the queue: the formatted line plus its creation time, which decides the
        /// day file.
        /// </summary>
        internal struct LogRecord
        {
            public LogRecord(DateTime current,string message)
            {
                Current = current;
                Message = message;
            }
            public DateTime Current { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// One open log file for one calendar day, with counters for lines written and lines
        /// awaiting a flush.
        /// </summary>
        internal struct LogRecordWriter
        {
            public LogRecordWriter(DateTime date)
            {
                Date = date;
                // Always begins at file 01; FileMode.Append means a restart on the same day
                // continues that file, while the line count starts again from zero.
                FileNum = 1u;
                LogFile = GetLogFilePath(date, FileNum);

                var fs= File.Open(LogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                Writer = new StreamWriter(fs,_logEncoding);
                WritedSize = 0ul;
                WaitFlushSize = 0u;
            }

            public DateTime Date { get; set; }
            private uint FileNum { get; set; }
            public StreamWriter Writer { get; set; }
            public string LogFile { get; set; }
            public ulong WritedSize { get;  set; }
            public uint WaitFlushSize { get;  set; }

            /// <summary>
            /// Compares only year, month and day, so any time on the writer's date matches.
            /// </summary>
            public bool InDate(DateTime date)
            {
                return (this.Date.Year== date.Year)&&
                       (this.Date.Month == date.Month) &&
                       (this.Date.Day == date.Day);
            }
            public void Dispose()
            {
                // The null check makes a second Dispose on the same writer do nothing.
                if (Writer != null)
                {
                    Writer.Flush();
                    WaitFlushSize = 0u;
                    WritedSize = 0ul;

                    Writer.Dispose();
                    Writer = null;
                }
            }

            public void Flush()
            {
                // Skips the flush when no line has been written since the last one.
                if (Writer != null && WaitFlushSize > 0)
                {
                    Writer.Flush();
                    WaitFlushSize = 0u;
                }
            }

            public void WriteLine(string msg)
            { 
                if (Writer != null)
                {
                    Writer.WriteLine(msg); 

                    WritedSize++;
                    WaitFlushSize++;

                    // For example, with a flush limit of 100 the 101st pending line triggers a
                    // flush and resets the count.
                    if (WaitFlushSize > OscarEventLog._logFlushMaxSize)
                    {
                        Writer.Flush();
                        WaitFlushSize = 0u;
                    }

                    // Rolls by line count: with a limit of 1000, the 1001st line in a file closes
                    // it and opens the next number for the same date, such as _02, with the
                    // counters reset.
                    if (WritedSize > OscarEventLog._logFileMaxSize)
                    {
                        Writer.Flush();
                        WaitFlushSize = 0u;
                        Writer.Dispose(); 

                        WritedSize = 0ul;
                        FileNum++;
                        LogFile = GetLogFilePath(Date, FileNum);
                        var fs= File.Open(LogFile, FileMode.Append, FileAccess.Write, FileShare.Write);
                        Writer = new StreamWriter(fs, _logEncoding);
                    }
                }
            }
        }

  
    }
}
