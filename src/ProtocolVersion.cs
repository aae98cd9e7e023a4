namespace System.Data.OscarClient
{
    /// <summary>
    /// The wire protocol version of a connection (the <c>ProtocolType</c> connection string
    /// keyword). Later versions compare greater.
    /// </summary>
    internal enum ProtocolVersion
    {
        /// <summary>
        /// Not yet assigned.
        /// </summary>
        PROTOCOL_UNASSIGNED = -1,

        /// <summary>
        /// No version.
        /// </summary>
        NONE = 0,

        PROTOCOL_V1 = 1,
        PROTOCOL_V2 = 2,
        PROTOCOL_V3 = 3,
        PROTOCOL_V4 = 4
    }
}
