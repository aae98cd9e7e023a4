namespace System.Data.OscarClient
{
    /// <summary>
    /// A date and time of day with no zone, in the range of <see cref="DateTime"/>, to the tick
    /// (100 ns); the wire keeps microseconds. It converts implicitly to and from
    /// <see cref="DateTime"/>; the kind of a <see cref="DateTime"/> is not kept, and one made
    /// from a stamp is <see cref="DateTimeKind.Unspecified"/>. The default value is
    /// 0001-01-01 00:00:00.
    /// </summary>
    public readonly struct OscarTimeStamp
    {
        #region Fields

        private const long TicksPerMicrosecond = 10L;

        /// <summary>
        /// Ticks since 0001-01-01 00:00:00, as <see cref="DateTime.Ticks"/>.
        /// </summary>
        private readonly long _ticks;

        #endregion

        #region Constructors

        /// <summary>
        /// The given time of day on the given date.
        /// </summary>
        public OscarTimeStamp(OscarDate date, OscarTime time)
        {
            _ticks = new DateTime(date.Year, date.Month, date.Day).Ticks + time.Ticks;
        }

        private OscarTimeStamp(long ticks)
        {
            _ticks = ticks;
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

        /// <summary>
        /// The hour, 0 to 23.
        /// </summary>
        public int Hours => ToDateTime().Hour;

        /// <summary>
        /// The minute, 0 to 59.
        /// </summary>
        public int Minutes => ToDateTime().Minute;

        /// <summary>
        /// The second, 0 to 59.
        /// </summary>
        public int Seconds => ToDateTime().Second;

        /// <summary>
        /// The microseconds within the second, 0 to 999999.
        /// </summary>
        public long Microseconds => _ticks / TicksPerMicrosecond % 1000000;

        /// <summary>
        /// Ticks since 0001-01-01 00:00:00, as <see cref="DateTime.Ticks"/>.
        /// </summary>
        public long Ticks => _ticks;

        #endregion

        #region Operators

        /// <summary>
        /// The date and time of a <see cref="DateTime"/>; its kind is dropped.
        /// </summary>
        public static implicit operator OscarTimeStamp(DateTime value)
        {
            return new OscarTimeStamp(value.Ticks);
        }

        /// <summary>
        /// A <see cref="DateTime"/> of kind <see cref="DateTimeKind.Unspecified"/>.
        /// </summary>
        public static implicit operator DateTime(OscarTimeStamp value)
        {
            return value.ToDateTime();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The stamp as "yyyy-MM-dd HH:mm:ss", followed by the fraction of the second without its
        /// trailing zeros when there is one.
        /// </summary>
        public override string ToString()
        {
            return new OscarDate(ToDateTime()).ToString() + " " + new OscarTime(_ticks).ToString();
        }

        private DateTime ToDateTime()
        {
            return new DateTime(_ticks);
        }

        #endregion
    }
}
