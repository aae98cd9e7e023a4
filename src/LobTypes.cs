namespace System.Data.OscarClient
{
    /// <summary>
    /// The large object type a locator names (locator codes 0, 1 and 2; anything else is OTHERS).
    /// </summary>
    internal enum LobTypes
    {
        SLOB,
        BLOB,
        CLOB,
        OTHERS
    }
}
