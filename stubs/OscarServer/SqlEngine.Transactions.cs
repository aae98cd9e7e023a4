// A stand-in for the Oscar database server, written for this project's tests and example.
// Transaction control: BEGIN / START TRANSACTION / COMMIT / END / ROLLBACK go to SQLite as plain
// BEGIN / COMMIT / ROLLBACK on the session's own connection (so uncommitted rows stay invisible to
// other connections); a redundant BEGIN or COMMIT answers with a warning instead of an error.
// SAVEPOINT, RELEASE and ROLLBACK TO pass through to SQLite unchanged.

namespace OscarServer;

internal sealed partial class SqlEngine
{
    [StatementHandler(20)]
    private StatementResult? HandleTransaction(Statement st)
    {
        string verb;
        switch (st.Keyword)
        {
            case "BEGIN":
                if (!st.Match(@"^BEGIN(\s+(WORK|TRANSACTION)\b.*)?(\s+ISOLATION\s+LEVEL\b.*)?$").Success) return null;
                verb = "BEGIN";
                break;
            case "START":
                if (!st.Match(@"^START\s+TRANSACTION\b").Success) return null;
                verb = "BEGIN";
                break;
            case "COMMIT":
            case "END":
                if (!st.Match(@"^(COMMIT|END)(\s+(WORK|TRANSACTION))?$").Success) return null;
                verb = "COMMIT";
                break;
            case "ROLLBACK":
                if (!st.Match(@"^ROLLBACK(\s+(WORK|TRANSACTION))?$").Success) return null;
                verb = "ROLLBACK";
                break;
            default:
                return null;
        }

        if (verb == "BEGIN" && InTransaction)
            return StatementResult.Done().WithNotice("WARNING", "25001", "there is already a transaction in progress");
        if (verb != "BEGIN" && !InTransaction)
            return StatementResult.Done().WithNotice("WARNING", "25P01", "there is no transaction in progress");

        MaterializeOpenResults();
        using (var cmd = Connection.CreateCommand())
        {
            cmd.CommandText = verb;
            cmd.ExecuteNonQuery();
        }
        if (verb == "COMMIT") _server.BumpLsn();
        return StatementResult.Done();
    }
}
