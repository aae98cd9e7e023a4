namespace System.Data.OscarClient
{
    /// <summary>
    /// The bind type codes sent with parameter values in the prepare and execute requests.
    /// </summary>
    internal enum OscarType
    {
        /// <summary>
        /// Numbers (integers and doubles), in the number encoding of <see cref="TypeConverterV2"/>.
        /// </summary>
        Integer = 1,
        VARCHAR = 2,
        Date = 3,
        Time = 4,
        TimeTZ = 5,
        TimeStamp = 6,
        TimestampTZ = 7,
        Intervalytm = 8,
        Intervaldts = 9,
        Boolean = 10
    }
}
