/*
 * Tracks the highest log sequence number seen, either per thread or shared across the process. Set
 * only ever raises the stored value. SetQueryLsn picks the store from the connection's
 * ThreadSyncRead flag and sends that value to the server only when it is ahead of the connection's
 * TransactionLsn.
 */
using System.Threading;
namespace System.Data.OscarClient
{
    public class SyncLsn
    {
        private const long Interval = 500;
        private static long _lsn = 0;
        /// <summary>
        /// Each thread gets its own copy, which starts at Interval, so a fresh thread reads 500
        /// rather than 0.
        /// </summary>
        private static ThreadLocal<long> _syncLsn = new ThreadLocal<long>(() => Interval);
        public static long Read(bool sync)
        {
            if (sync)
                return _syncLsn.Value;
            else
                return Interlocked.Read(ref _lsn);
        }

        public static void Set(bool sync, long lsn)
        {
            if (sync)
            {
                // The value only moves up: with 700 stored, Set(true, 600) leaves 700.
                if (_syncLsn.Value < lsn)
                    _syncLsn.Value = lsn;
            }
            else
            {
                if (Interlocked.Read(ref _lsn) < lsn)
                    Interlocked.Exchange(ref _lsn, lsn);
            }
        }

        internal static void SetQueryLsn(OscarConnection connection)
        {
            if (connection.ThreadSyncRead)
            {
                long lsn = _syncLsn.Value;
                // For example, with 500 stored and TransactionLsn at 300, a packet is sent and
                // TransactionLsn becomes 500, so a repeat call sends nothing.
                if (lsn > connection.TransactionLsn)
                {
                    Oscar.OscarQueryLsn packet = new Oscar.OscarQueryLsn(lsn);
                    packet.WriteToStream(connection.InnerConnector.Stream);
                    connection.TransactionLsn = lsn;
                    return;
                }
            }
            else
            {
                // This is the same check as the per-thread branch, but against the process-wide
                // value.
                long lsn = Interlocked.Read(ref _lsn);
                if (lsn > connection.TransactionLsn)
                {
                    Oscar.OscarQueryLsn packet = new Oscar.OscarQueryLsn(lsn);
                    packet.WriteToStream(connection.InnerConnector.Stream);
                    connection.TransactionLsn = lsn;
                    return;
                }
            }
        }
    }
}
