namespace System.Data.OscarClient
{
    /// <summary>
    /// The server version families the client tells apart (large object function OIDs differ
    /// between them).
    /// </summary>
    internal enum ServerMajorVersion
    {
        VERSION_55,
        VERSION_56,
        VERSION_57,
        VERSION_69
    }
}
