using System.Globalization;

namespace System.Data.OscarClient
{
    /// <summary>
    /// A calendar date with no time of day, in the range of <see cref="DateTime"/> (years 1 to
    /// 9999). The default value is 0001-01-01.
    /// </summary>
    public readonly struct OscarDate
    {
        #region Fields

        /// <summary>
        /// Days since 0001-01-01.
        /// </summary>
        private readonly int _dayNumber;

        #endregion

        #region Constructors

        /// <summary>
        /// The date part of a <see cref="DateTime"/>; its time of day and kind are dropped.
        /// </summary>
        public OscarDate(DateTime date)
        {
            _dayNumber = (int)(date.Ticks / TimeSpan.TicksPerDay);
        }

        /// <summary>
        /// The given calendar date.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The parts do not make a date from 0001-01-01 to 9999-12-31.</exception>
        public OscarDate(int year, int month, int day)
            : this(new DateTime(year, month, day))
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The year, 1 to 9999.
        /// </summary>
        public int Year => ToDateTime().Year;

        /// <summary>
        /// The month, 1 to 12.
        /// </summary>
        public int Month => ToDateTime().Month;

        /// <summary>
        /// The day of the month, 1 to 31.
        /// </summary>
        public int Day => ToDateTime().Day;

        #endregion

        #region Methods

        /// <summary>
        /// The date as "yyyy-MM-dd".
        /// </summary>
        public override string ToString()
        {
            return ToDateTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private DateTime ToDateTime()
        {
            return new DateTime(_dayNumber * TimeSpan.TicksPerDay);
        }

        #endregion
    }
}
