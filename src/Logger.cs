/*
 * Queues timestamped log messages in memory, and a background task appends them to text files in
 * an "oscar_logs" folder under the current directory. This happens only if that folder already
 * exists when the class is first used. Callers only enqueue, while the static constructor starts
 * the endless writer loop that drains the queue in batches and sleeps between them.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.Data.OscarClient
{
    public class Logger
    {
        private static string LOGDIR = Path.Combine(Directory.GetCurrentDirectory(), "oscar_logs");
        private static readonly ConcurrentQueue<string> WAITLOGS = new ConcurrentQueue<string>();
        private static bool LOGENABLED = false;
        private static long MAXLINE = 1000000;
        /// <summary>
        /// Serves as both the sleep in milliseconds and the batch cap, so at most 500 messages are
        /// written per 500 ms, about 1000 per second.
        /// </summary>
        private static int WRITEINTERVAL = 500;//ms
        static Logger()
        {
            // Without the folder, logging stays disabled and every message is dropped.
            if (!Directory.Exists(LOGDIR)) return;
            LOGENABLED = true;
            long LogCount = 0;
            var logPath = Path.Combine(LOGDIR, "connect_log_" + DateTime.Now.ToString("yyMMddHHmmss") + ".txt");
            Task.Factory.StartNew(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                while (true)
                {
                    List<string> logList = new List<string>();
                    int maxCount = 0;
                    while (true)
                    {
                        if (maxCount >= WRITEINTERVAL || !WAITLOGS.TryDequeue(out string msgOut))
                        {
                            break;
                        }
                        maxCount++;
                        logList.Add(msgOut);
                    }

                    LogCount += maxCount;
                    if (logList.Count > 0)
                    {
                        // Once the running count passes the limit, this batch starts a new file
                        // and the count restarts at zero.
                        if (LogCount > MAXLINE)
                        {
                            logPath = Path.Combine(LOGDIR, "connect_log_" + DateTime.Now.ToString("yyMMddHHmmss") + ".txt");
                            LogCount = 0;
                        }
                        using (StreamWriter writer = new StreamWriter(logPath, true, Encoding.UTF8))
                        {
                            foreach (string str in logList)
                            {
                                writer.WriteLine(str);
                            }
                            writer.Flush();
                        }
                    }
                    Thread.Sleep(WRITEINTERVAL);
                }
            }, TaskCreationOptions.LongRunning);
        }
        internal static void MsgInformation(string msg)
        {
            if (!LOGENABLED) return;
            // The timestamp records enqueue time, not write time.
            WAITLOGS.Enqueue(DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + msg);
        }
    }
}
