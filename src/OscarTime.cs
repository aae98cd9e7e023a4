using System.Globalization;

namespace System.Data.OscarClient
{
    /// <summary>
    /// A time of day with no date and no zone, to the tick (100 ns); the wire keeps
    /// microseconds. Its ticks are always within one day, from 00:00:00 up to but not including
    /// 24:00:00: a tick count from a date and time, or one outside the day, is taken modulo one
    /// day. The default value is midnight.
    /// </summary>
    public readonly struct OscarTime
    {
        #region Fields

        private const long TicksPerMicrosecond = 10L;

        /// <summary>
        /// Ticks since midnight, 0 to <see cref="TimeSpan.TicksPerDay"/> - 1.
        /// </summary>
        private readonly long _ticks;

        #endregion

        #region Constructors

        /// <summary>
        /// The time of day of a date, which has no clock time: midnight.
        /// </summary>
        public OscarTime(OscarDate date)
        {
            _ticks = 0;
        }

        /// <summary>
        /// The time of day of a <see cref="DateTime"/>; its date is dropped.
        /// </summary>
        public OscarTime(DateTime time)
        {
            _ticks = time.TimeOfDay.Ticks;
        }

        /// <summary>
        /// The given clock time; microseconds are the part of the second (0..999999). Parts out
        /// of their range carry over, and the result is taken modulo one day.
        /// </summary>
        public OscarTime(int hours, int minutes, int seconds, int microseconds)
            : this((((long)hours * 60 + minutes) * 60 + seconds) * TimeSpan.TicksPerSecond + microseconds * TicksPerMicrosecond)
        {
        }

        /// <summary>
        /// The time of day of a tick count, taken modulo one day: ticks since midnight, or the
        /// ticks of a <see cref="DateTime"/> whose date is to be dropped.
        /// </summary>
        public OscarTime(long ticks)
        {
            ticks %= TimeSpan.TicksPerDay;
            _ticks = ticks < 0 ? ticks + TimeSpan.TicksPerDay : ticks;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The hour, 0 to 23.
        /// </summary>
        public int Hours => (int)(_ticks / TimeSpan.TicksPerHour);

        /// <summary>
        /// The minute, 0 to 59.
        /// </summary>
        public int Minutes => (int)(_ticks / TimeSpan.TicksPerMinute % 60);

        /// <summary>
        /// The second, 0 to 59.
        /// </summary>
        public int Seconds => (int)(_ticks / TimeSpan.TicksPerSecond % 60);

        /// <summary>
        /// Ticks since midnight.
        /// </summary>
        public long Ticks => _ticks;

        #endregion

        #region Operators

        /// <summary>
        /// The time since midnight.
        /// </summary>
        public static explicit operator TimeSpan(OscarTime time)
        {
            return new TimeSpan(time._ticks);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The time as "HH:mm:ss", followed by the fraction of the second without its trailing
        /// zeros when there is one.
        /// </summary>
        public override string ToString()
        {
            string text = string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", Hours, Minutes, Seconds);
            long fraction = _ticks % TimeSpan.TicksPerSecond;
            if (fraction != 0)
            {
                text += "." + fraction.ToString("0000000", CultureInfo.InvariantCulture).TrimEnd('0');
            }
            return text;
        }

        #endregion
    }
}
