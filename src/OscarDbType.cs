namespace System.Data.OscarClient
{
    /// <summary>
    /// The Oscar data types of columns and parameters. The values are dense from 0 so that they
    /// can index per-type tables; the names double as SQL type text (casts, import headers).
    /// </summary>
    public enum OscarDbType
    {
        /// <summary>text</summary>
        Text = 0,
        /// <summary>varchar</summary>
        VarChar = 1,
        /// <summary>bpchar</summary>
        Char = 2,
        /// <summary>clob</summary>
        Clob = 3,
        /// <summary>int2</summary>
        SmallInt = 4,
        /// <summary>int4</summary>
        Integer = 5,
        /// <summary>int8</summary>
        BigInt = 6,
        /// <summary>tinyint</summary>
        TinyInt = 7,
        /// <summary>float4</summary>
        Real = 8,
        /// <summary>float8</summary>
        Double = 9,
        /// <summary>numeric</summary>
        Numeric = 10,
        /// <summary>decimal</summary>
        Decimal = 11,
        /// <summary>hpfloat</summary>
        HPFloat = 12,
        /// <summary>lpfloat</summary>
        LPFloat = 13,
        /// <summary>bytea</summary>
        Bytea = 14,
        /// <summary>binary</summary>
        Binary = 15,
        /// <summary>varbinary</summary>
        VarBinary = 16,
        /// <summary>blob</summary>
        Blob = 17,
        /// <summary>bool</summary>
        Boolean = 18,
        /// <summary>bit, varbit</summary>
        Bit = 19,
        /// <summary>date</summary>
        Date = 20,
        /// <summary>time</summary>
        Time = 21,
        /// <summary>timetz</summary>
        TimeTZ = 22,
        /// <summary>timestamp</summary>
        TimeStamp = 23,
        /// <summary>timestamptz</summary>
        TimestampTZ = 24,
        /// <summary>interval</summary>
        Interval = 25,
        /// <summary>intervalytm (year to month)</summary>
        Intervalytm = 26,
        /// <summary>intervaldts (day to second)</summary>
        Intervaldts = 27
    }
}
