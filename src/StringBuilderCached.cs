using System.Text;

namespace System.Data.OscarClient
{
    /// <summary>
    /// Provides a cached reusable instance of StringBuilder per thread.
    /// </summary>
    public static class StringBuilderCached
    {
        /// <summary>
        /// The largest capacity we will cache
        /// </summary>
        internal const int MaxBuilderSize = 360;

        /// <summary>
        /// The default string builder capacity
        /// </summary>
        private const int DefaultCapacity = 64;

        /// <summary>
        /// One slot per thread, so a rented builder is never shared across threads and no locking
        /// is needed.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _instance;

        /// <summary>
        /// Get a StringBuilder for the specified capacity.
        /// If a StringBuilder of an appropriate size is cached, it will be returned and the cache emptied.
        /// </summary>
        public static StringBuilder Rent(string seedstr, int capacity = DefaultCapacity)
        {
            // Requests above MaxBuilderSize always get a fresh builder and never touch the cache.
            if (capacity <= MaxBuilderSize)
            {
                StringBuilder StringBuilder = _instance;
                // The cached builder is reused only if it already holds the requested capacity;
                // otherwise it stays cached and a new one is made.
                if (StringBuilder != null && capacity <= StringBuilder.Capacity)
                {
                    // The slot is emptied before handing the builder out, so a second Rent on this
                    // thread cannot get the same instance while it is in use.
                    _instance = null;
                    StringBuilder.Clear();
                    StringBuilder.Append(seedstr);
                    return StringBuilder;
                }
            }

            // A builder made here may later be cached by Return if its final capacity is at most
            // MaxBuilderSize.
            return new StringBuilder(seedstr, capacity);
        }

        /// <summary>
        /// Get a StringBuilder for the specified capacity.
        /// If a StringBuilder of an appropriate size is cached, it will be returned and the cache emptied.
        /// </summary>
        public static StringBuilder Rent(int capacity = DefaultCapacity)
        {
            // Same rule as the seeded overload: capacities above MaxBuilderSize bypass the cache.
            if (capacity <= MaxBuilderSize)
            {
                StringBuilder StringBuilder = _instance;
                if (StringBuilder != null && capacity <= StringBuilder.Capacity)
                {
                    // Clearing the slot first keeps the one-owner rule: the caller now owns this
                    // builder until Return.
                    _instance = null;
                    StringBuilder.Clear();
                    return StringBuilder;
                }
            }

            return new StringBuilder(capacity);
        }

        /// <summary>
        /// Place the specified builder in the cache if it is not too big.
        /// The StringBuilder should not be used after it has been returned.
        /// Returning two builders is an error.
        /// </summary>
        public static void Return(StringBuilder sb)
        {
            // Builders that grew past MaxBuilderSize while in use are dropped, so the cache never
            // pins a large buffer; a smaller returned builder replaces any one already cached.
            if (sb.Capacity <= MaxBuilderSize)
            {
                _instance = sb;
            }
        }

        /// <summary>Returns the builder to the shared pool and returns the string.</summary>
        /// <param name="sb">The builder to be returned to the pool.</param>
        public static string ToStringAndReturn(this StringBuilder sb)
        {
            // The string is taken before Return because the builder may be cleared and reused by
            // the next Rent on this thread.
            string result = sb.ToString();
            Return(sb);
            return result;
        }

        /// <summary>ToString and Return</summary>
        public static string ToStringAndReturn(this StringBuilder sb, int startIndex, int length)
        {
            // Same order as above: copy the range out first, then give the builder back.
            var result = sb.ToString(startIndex, length);
            Return(sb);
            return result;
        }
    }
}
