namespace System.Data.OscarClient.Oscar.Protocol.RequestMessage
{
    /// <summary>
    /// The request a command is sent as. The values are the requests' tag bytes.
    /// </summary>
    internal enum PacketTypes
    {
        QUERY_V2 = 1,
        SELECT_FETCH = 2,
        PREPARE_EXECUTE_FETCH = 3,
        EXECUTE_FETCH = 4,
        PREPARE_EXECUTE = 5,
        EXECUTE = 6,
        PREPARE_BATCH = 7,
        FETCH_MORE = 8,
        BATCH = 10,
        QUERY_V1 = 'Q'
    }
}
