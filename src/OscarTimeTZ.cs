namespace System.Data.OscarClient
{
    /// <summary>
    /// A time of day with the offset of its zone. The clock time is kept as given, not moved to
    /// UTC: 10:00 +05:30 has Hours 10. A value made without a zone has the default one, UTC. The
    /// default value is 00:00 UTC.
    /// </summary>
    public readonly struct OscarTimeTZ
    {
        #region Fields

        private readonly OscarTime _time;
        private readonly OscarTimeZone _timeZone;

        #endregion

        #region Constructors

        /// <summary>
        /// The given clock time in UTC.
        /// </summary>
        public OscarTimeTZ(OscarTime time)
            : this(time, new OscarTimeZone())
        {
        }

        /// <summary>
        /// The given clock time in the given zone.
        /// </summary>
        public OscarTimeTZ(OscarTime time, OscarTimeZone timeZone)
        {
            _time = time;
            _timeZone = timeZone;
        }

        /// <summary>
        /// The clock time of a tick count (taken modulo one day, as by
        /// <see cref="OscarTime(long)"/>) in UTC.
        /// </summary>
        public OscarTimeTZ(long ticks)
            : this(new OscarTime(ticks), new OscarTimeZone())
        {
        }

        /// <summary>
        /// The clock time of a tick count (taken modulo one day, as by
        /// <see cref="OscarTime(long)"/>) in the given zone.
        /// </summary>
        public OscarTimeTZ(long ticks, OscarTimeZone timeZone)
            : this(new OscarTime(ticks), timeZone)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The hour of the clock time, 0 to 23.
        /// </summary>
        public int Hours => _time.Hours;

        /// <summary>
        /// The minute of the clock time, 0 to 59.
        /// </summary>
        public int Minutes => _time.Minutes;

        /// <summary>
        /// The second of the clock time, 0 to 59.
        /// </summary>
        public int Seconds => _time.Seconds;

        /// <summary>
        /// Ticks of the clock time since midnight.
        /// </summary>
        public long Ticks => _time.Ticks;

        /// <summary>
        /// The offset of the zone.
        /// </summary>
        public OscarTimeZone TimeZone => _timeZone;

        #endregion

        #region Operators

        /// <summary>
        /// The clock time and offset of a <see cref="DateTimeOffset"/>; its date is dropped.
        /// </summary>
        public static explicit operator OscarTimeTZ(DateTimeOffset value)
        {
            return new OscarTimeTZ(value.TimeOfDay.Ticks, new OscarTimeZone(value.Offset));
        }

        /// <summary>
        /// A <see cref="DateTimeOffset"/> with the clock time and offset on 0001-01-02. The date
        /// is the second day of the calendar so that any offset up to 14 hours east still gives
        /// a valid UTC time.
        /// </summary>
        /// <exception cref="ArgumentException">The offset is not whole minutes or is beyond 14 hours.</exception>
        public static explicit operator DateTimeOffset(OscarTimeTZ time)
        {
            OscarTimeZone zone = time._timeZone;
            return new DateTimeOffset(TimeSpan.TicksPerDay + time.Ticks, new TimeSpan(zone.Hours, zone.Minutes, zone.Seconds));
        }

        #endregion

        #region Methods

        /// <summary>
        /// The clock time followed by the offset, as "HH:mm:ss+hh:mm".
        /// </summary>
        public override string ToString()
        {
            return _time.ToString() + _timeZone.ToString();
        }

        #endregion
    }
}
