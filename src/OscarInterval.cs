using System.Globalization;
using System.Text;

namespace System.Data.OscarClient
{
    /// <summary>
    /// A span of time in three parts: months (the year-to-month part, a year being 12 months),
    /// days, and the time within a day in ticks (the day-to-second part). The time part is kept
    /// under one day, whole days in it being carried into the days, and with the same sign as
    /// the days, so 1 day and -1 hour is kept as 23 hours. <see cref="Hours"/>,
    /// <see cref="Minutes"/> and <see cref="Seconds"/> are the parts of that time, with its sign,
    /// as with <see cref="TimeSpan"/>.
    /// </summary>
    public readonly struct OscarInterval
    {
        #region Fields

        /// <summary>
        /// Days a month counts for in <see cref="TotalTicks"/>.
        /// </summary>
        private const int DaysPerMonth = 30;

        private readonly int _months;
        private readonly int _days;

        /// <summary>
        /// The time within a day, with the sign of the days when those are not zero.
        /// </summary>
        private readonly long _ticks;

        #endregion

        #region Constructors

        /// <summary>
        /// An interval of months, days and ticks.
        /// </summary>
        /// <exception cref="OverflowException">The days, with the whole days of the ticks, do not fit an int.</exception>
        public OscarInterval(int months, int days, long ticks)
        {
            long allDays = days + ticks / TimeSpan.TicksPerDay;
            ticks %= TimeSpan.TicksPerDay;
            if (allDays > 0 && ticks < 0)
            {
                allDays--;
                ticks += TimeSpan.TicksPerDay;
            }
            else if (allDays < 0 && ticks > 0)
            {
                allDays++;
                ticks -= TimeSpan.TicksPerDay;
            }
            _months = months;
            _days = checked((int)allDays);
            _ticks = ticks;
        }

        /// <summary>
        /// An interval of years and months, then days, hours, minutes, seconds and milliseconds.
        /// </summary>
        /// <exception cref="OverflowException">The months or days do not fit an int.</exception>
        public OscarInterval(int years, int months, int days, int hours, int minutes, int seconds, int milliseconds)
            : this(checked(years * 12 + months), days,
                   hours * TimeSpan.TicksPerHour + minutes * TimeSpan.TicksPerMinute
                   + seconds * TimeSpan.TicksPerSecond + milliseconds * TimeSpan.TicksPerMillisecond)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The months, years included (14 for 1 year 2 months).
        /// </summary>
        public int Months => _months;

        /// <summary>
        /// The whole days.
        /// </summary>
        public int Days => _days;

        /// <summary>
        /// The hours of the time within a day, -23 to 23.
        /// </summary>
        public int Hours => (int)(_ticks / TimeSpan.TicksPerHour);

        /// <summary>
        /// The minutes of the time within a day beyond its hours, -59 to 59.
        /// </summary>
        public int Minutes => (int)(_ticks / TimeSpan.TicksPerMinute % 60);

        /// <summary>
        /// The seconds of the time within a day beyond its minutes, -59 to 59.
        /// </summary>
        public int Seconds => (int)(_ticks / TimeSpan.TicksPerSecond % 60);

        /// <summary>
        /// The time within a day in ticks, without the days and months.
        /// </summary>
        public long Ticks => _ticks;

        /// <summary>
        /// The whole interval in ticks, each month counted as 30 days.
        /// </summary>
        /// <exception cref="OverflowException">The total does not fit a long.</exception>
        public long TotalTicks => checked(((long)_months * DaysPerMonth + _days) * TimeSpan.TicksPerDay + _ticks);

        #endregion

        #region Methods

        /// <summary>
        /// The interval as "+Y-MM" for the months, then "+D HH:mm:ss" (with the fraction of the
        /// second when there is one) for the days and time, each part shown when it is not zero:
        /// "+1-02 +3 04:05:06.5", "-0 01:00:00", "+0-06".
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            if (_months != 0)
            {
                long months = Math.Abs((long)_months);
                text.Append(_months < 0 ? '-' : '+')
                    .Append((months / 12).ToString(CultureInfo.InvariantCulture))
                    .Append('-')
                    .Append((months % 12).ToString("00", CultureInfo.InvariantCulture));
            }
            if (_days != 0 || _ticks != 0 || _months == 0)
            {
                if (text.Length > 0)
                {
                    text.Append(' ');
                }
                bool negative = _days < 0 || _ticks < 0;
                text.Append(negative ? '-' : '+')
                    .Append(Math.Abs((long)_days).ToString(CultureInfo.InvariantCulture))
                    .Append(' ')
                    .Append(new OscarTime(Math.Abs(_ticks)).ToString());
            }
            return text.ToString();
        }

        #endregion
    }
}
