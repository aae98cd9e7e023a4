namespace System.Data.OscarClient.Oscar.Protocol.RequestMessage
{
    /// <summary>
    /// The kind of SQL statement a command text holds, as the packet parser tells it.
    /// </summary>
    internal enum SqlStatementType
    {
        None,
        SelectStatement,
        MultiStatement,
        CreateStatement,
        ImportStatement,
        AnonymousStatement,
        PrepareStatement,
        PrepareSelectStatement,
        QueryPlanStatement
    }
}
