namespace System.Data.OscarClient
{
    /// <summary>
    /// The large object kinds, each with its own set of server functions.
    /// </summary>
    internal enum OscarLobType
    {
        BLOB_FUNC,
        CLOB_FUNC,
        BFILE_FUNC
    }
}
