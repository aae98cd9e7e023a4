namespace System.Data.OscarClient
{
    /// <summary>
    /// A date and time of day with the offset of its zone. The clock time is kept as given, not
    /// moved to UTC: 2024-03-07 10:00 +05:30 has Hours 10, and <see cref="Ticks"/> counts that
    /// clock time, as <see cref="DateTimeOffset.Ticks"/> does. It converts implicitly to the
    /// clock time as a <see cref="DateTime"/> of kind <see cref="DateTimeKind.Unspecified"/>,
    /// with the offset dropped. The default value is 0001-01-01 00:00:00 UTC.
    /// </summary>
    public readonly struct OscarTimeStampTZ
    {
        #region Fields

        // No constructor other than the parameterless one fills these yet:
        // TypeConverterV2.convertBytesToTimeStampTZ returns the default value.
#pragma warning disable CS0649
        /// <summary>
        /// Ticks of the clock time since 0001-01-01 00:00:00.
        /// </summary>
        private readonly long _ticks;

        private readonly OscarTimeZone _timeZone;
#pragma warning restore CS0649

        #endregion

        #region Properties

        /// <summary>
        /// The date of the clock time.
        /// </summary>
        public OscarDate Date => new OscarDate(ToDateTime());

        /// <summary>
        /// The clock time of day.
        /// </summary>
        public OscarTime LocalTime => new OscarTime(_ticks);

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
        /// The hour of the clock time, 0 to 23.
        /// </summary>
        public int Hours => ToDateTime().Hour;

        /// <summary>
        /// The minute of the clock time, 0 to 59.
        /// </summary>
        public int Minutes => ToDateTime().Minute;

        /// <summary>
        /// The second of the clock time, 0 to 59.
        /// </summary>
        public int Seconds => ToDateTime().Second;

        /// <summary>
        /// Ticks of the clock time since 0001-01-01 00:00:00.
        /// </summary>
        public long Ticks => _ticks;

        /// <summary>
        /// The offset of the zone.
        /// </summary>
        public OscarTimeZone TimeZone => _timeZone;

        #endregion

        #region Operators

        /// <summary>
        /// The clock time, of kind <see cref="DateTimeKind.Unspecified"/>; the offset is dropped.
        /// </summary>
        public static implicit operator DateTime(OscarTimeStampTZ value)
        {
            return value.ToDateTime();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The stamp as "yyyy-MM-dd HH:mm:ss+hh:mm", with the fraction of the second after the
        /// seconds when there is one.
        /// </summary>
        public override string ToString()
        {
            return Date.ToString() + " " + LocalTime.ToString() + _timeZone.ToString();
        }

        private DateTime ToDateTime()
        {
            return new DateTime(_ticks);
        }

        #endregion
    }
}
