namespace System.Data.OscarClient
{
    /// <summary>
    /// The kind of statement a completion reply reports.
    /// </summary>
    internal enum QueryType
    {
        /// <summary>
        /// SELECT and every other statement (status codes 30 to 33).
        /// </summary>
        OTHERS,

        /// <summary>
        /// Status code 20.
        /// </summary>
        DELETE,

        /// <summary>
        /// Status code 25.
        /// </summary>
        UPDATE,

        /// <summary>
        /// Status code 21.
        /// </summary>
        INSERT,

        /// <summary>
        /// Status "IB".
        /// </summary>
        INSERT_BULK,

        /// <summary>
        /// Any other status.
        /// </summary>
        INVALID
    }
}
