using System.Globalization;

namespace System.Data.OscarClient
{
    /// <summary>
    /// The offset of a time zone from UTC, as carried by time and timestamp values with a zone.
    /// Positive offsets are east of UTC, as with <see cref="DateTimeOffset.Offset"/>. The parts
    /// share the sign of the whole offset: -05:30 has Hours -5 and Minutes -30, which is how the
    /// wire stores it (hours +20 and minutes +60, so 15 and 30). The default value is UTC.
    /// </summary>
    public readonly struct OscarTimeZone
    {
        #region Fields

        /// <summary>
        /// The whole offset in seconds.
        /// </summary>
        private readonly int _totalSeconds;

        #endregion

        #region Constructors

        /// <summary>
        /// An offset of the given hours and minutes. The two are added, so they are expected to
        /// have the same sign: (-5, -30) is -05:30.
        /// </summary>
        public OscarTimeZone(int hours, int minutes)
        {
            _totalSeconds = hours * 3600 + minutes * 60;
        }

        /// <summary>
        /// An offset taken from a <see cref="TimeSpan"/>; parts below a second are dropped.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The offset is a day or more either way.</exception>
        public OscarTimeZone(TimeSpan offset)
        {
            if (offset.Ticks <= -TimeSpan.TicksPerDay || offset.Ticks >= TimeSpan.TicksPerDay)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), offset, "时区偏移必须小于一天");
            }
            _totalSeconds = (int)(offset.Ticks / TimeSpan.TicksPerSecond);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The whole hours of the offset, with its sign.
        /// </summary>
        public int Hours => _totalSeconds / 3600;

        /// <summary>
        /// The minutes of the offset beyond the whole hours (-59..59), with its sign.
        /// </summary>
        public int Minutes => _totalSeconds / 60 % 60;

        /// <summary>
        /// The seconds of the offset beyond the whole minutes (-59..59), with its sign; zero for
        /// every zone read from the wire.
        /// </summary>
        public int Seconds => _totalSeconds % 60;

        #endregion

        #region Methods

        /// <summary>
        /// The offset as "+hh:mm", or "+hh:mm:ss" when it has seconds.
        /// </summary>
        public override string ToString()
        {
            int total = Math.Abs(_totalSeconds);
            string text = string.Format(CultureInfo.InvariantCulture, "{0}{1:00}:{2:00}",
                _totalSeconds < 0 ? "-" : "+", total / 3600, total / 60 % 60);
            if (total % 60 != 0)
            {
                text += string.Format(CultureInfo.InvariantCulture, ":{0:00}", total % 60);
            }
            return text;
        }

        #endregion
    }
}
