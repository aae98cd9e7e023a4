// A stand-in for the Oscar database server, written for this project's tests and example.
// LISTEN name / UNLISTEN name|* keep this session's registrations; NOTIFY name [, 'payload'] posts a
// NotificationResponse (pid of the notifying session, condition name; the payload is not sent) to
// every session listening to that name, this one included (Session.Post: at once to an idle
// session, else inside its reply). Unquoted names are folded to upper case, quoted ones kept.
// DROP TABLE IF EXISTS of a missing table answers with a notice instead of going to SQLite.

using System.Text.RegularExpressions;

namespace OscarServer;

internal sealed partial class SqlEngine
{
    private const string IdentifierPattern = @"(?<name>""(?:[^""]|"""")+""|[A-Za-z_][\w$]*)";

    /// <summary>Condition names this session listens to (read from other sessions' threads).</summary>
    private readonly HashSet<string> _listening = new();

    /// <summary>Whether this session listens to the condition (any thread).</summary>
    public bool Listens(string condition)
    {
        lock (_listening) return _listening.Contains(condition);
    }

    [StatementHandler(50)]
    private StatementResult? HandleNotifications(Statement st)
    {
        Match m;
        switch (st.Keyword)
        {
            case "LISTEN" when (m = st.Match($@"^LISTEN\s+{IdentifierPattern}$")).Success:
                lock (_listening) _listening.Add(ConditionName(m));
                return StatementResult.Done();
            case "UNLISTEN" when (m = st.Match($@"^UNLISTEN\s+(?:\*|{IdentifierPattern})$")).Success:
                lock (_listening)
                {
                    if (m.Groups["name"].Success) _listening.Remove(ConditionName(m));
                    else _listening.Clear();
                }
                return StatementResult.Done();
            case "NOTIFY" when (m = st.Match($@"^NOTIFY\s+{IdentifierPattern}(?:\s*,\s*'(?:[^']|'')*')?$")).Success:
                string condition = ConditionName(m);
                var sessions = _server.Sessions.Values;
                int pid = sessions.First(s => s.Runs(this)).Pid;
                foreach (var s in sessions.Where(s => s.Listens(condition)))
                    s.Post(w => w.Notification(pid, condition));
                return StatementResult.Done();
            case "LISTEN" or "UNLISTEN" or "NOTIFY":
                throw OscarSqlException.Syntax($"syntax error in {st.Keyword} statement: " + st.Body);
            case "DROP" when (m = Regex.Match(StripSchemaQualifiers(st.Body), $@"^DROP\s+TABLE\s+IF\s+EXISTS\s+{IdentifierPattern}$", RegexOptions.IgnoreCase)).Success:
                string table = SqlText.Unquote(m.Groups["name"].Value);
                using (var cmd = Connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM (SELECT name FROM main.sqlite_master WHERE type = 'table' AND name = @t COLLATE NOCASE " +
                                      "UNION ALL SELECT name FROM temp.sqlite_master WHERE type = 'table' AND name = @t COLLATE NOCASE)";
                    cmd.Parameters.AddWithValue("@t", table);
                    if ((long)cmd.ExecuteScalar()! > 0) return null;
                }
                return StatementResult.Done().WithNotice("NOTICE", "00000", $"table \"{table.ToUpperInvariant()}\" does not exist, skipping");
            default:
                return null;
        }
    }

    private static string ConditionName(Match m)
    {
        string name = m.Groups["name"].Value;
        return name.StartsWith('"') ? SqlText.Unquote(name) : name.ToUpperInvariant();
    }
}
