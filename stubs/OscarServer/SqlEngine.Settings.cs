// A stand-in for the Oscar database server, written for this project's tests and example.
// SET and SHOW: session settings are accepted and remembered (CLIENT_ENCODING, AUTOCOMMIT, the
// isolation level, STMT_ROLLBACK, SEARCH_PATH, ...); SQLite never sees them.

namespace OscarServer;

internal sealed partial class SqlEngine
{
    /// <summary>
    /// SET stores each setting under its upper-cased name, stripping one pair of single quotes and
    /// folding doubled quotes, while SET TRANSACTION keeps only an isolation level; SHOW answers
    /// one text column from fixed values or those settings, else fails with 42704.
    /// </summary>
    [StatementHandler(10)]
    private StatementResult? HandleSet(Statement st)
    {
        if (st.Keyword != "SET") return null;

        var m = st.Match(@"^SET\s+(?:SESSION\s+CHARACTERISTICS\s+AS\s+)?TRANSACTION\s+(?<rest>.*)$");
        if (m.Success)
        {
            var iso = System.Text.RegularExpressions.Regex.Match(m.Groups["rest"].Value, @"ISOLATION\s+LEVEL\s+(?<level>READ\s+COMMITTED|READ\s+UNCOMMITTED|REPEATABLE\s+READ|SERIALIZABLE)",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (iso.Success)
                Settings["TRANSACTION_ISOLATION"] = System.Text.RegularExpressions.Regex.Replace(iso.Groups["level"].Value.ToUpperInvariant(), @"\s+", " ");
            return StatementResult.Done();
        }

        m = st.Match(@"^SET\s+(?:SESSION\s+|LOCAL\s+)?(?<name>[A-Za-z_][A-Za-z0-9_.]*)\s*(?:=|\s+TO\s+|\s+)\s*(?<value>.*)$");
        if (!m.Success) throw OscarSqlException.Syntax("syntax error in SET statement: " + st.Body);
        string name = m.Groups["name"].Value.ToUpperInvariant();
        string value = m.Groups["value"].Value.Trim();
        if (value.Length >= 2 && value[0] == '\'' && value[^1] == '\'') value = value.Substring(1, value.Length - 2).Replace("''", "'");
        Settings[name] = value;
        if (name == "CLIENT_ENCODING") ClientEncoding = value.ToUpperInvariant();
        return StatementResult.Done();
    }

    [StatementHandler(11)]
    private StatementResult? HandleShow(Statement st)
    {
        if (st.Keyword != "SHOW") return null;
        var m = st.Match(@"^SHOW\s+(?<name>[A-Za-z_][A-Za-z0-9_.]*)$");
        if (!m.Success) return null;
        string name = m.Groups["name"].Value.ToUpperInvariant();
        string? value = name switch
        {
            "SERVER_VERSION" => _server.Options.VersionText,
            "CLIENT_ENCODING" => ClientEncoding,
            "SERVER_ENCODING" => "UTF8",
            _ => Settings.TryGetValue(name, out var v) ? v : null,
        };
        if (value == null) throw new OscarSqlException("42704", $"unrecognized configuration parameter \"{m.Groups["name"].Value}\"");
        var col = new ColumnInfo { Name = name, Label = name, Type = WireType.Of(Oid.Text) };
        return new StatementResult { Rows = ResultCursor.FromRows(new[] { col }, new[] { new object?[] { value } }) };
    }
}
