// A stand-in for the Oscar database server, written for this project's tests and example.
// Runs the SQL a client sent on that client's own SQLite connection. Statements are tried against
// the special-statement handlers first (methods marked [StatementHandler] in the partial files
// SqlEngine.*.cs: SET, transactions, V1 cursors, PREPARE, ...); everything else is rewritten for
// the few Oscar-isms SQLite lacks and handed to SQLite.

using System.Data;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace OscarServer;

/// <summary>Marks a SqlEngine method <c>StatementResult? M(Statement st)</c> that may answer a statement
/// itself; handlers are tried by ascending order and the first non-null result wins.</summary>
[AttributeUsage(AttributeTargets.Method)]
internal sealed class StatementHandlerAttribute : Attribute
{
    public StatementHandlerAttribute(int order = 100)
    {
        Order = order;
    }

    public int Order { get; }
}

/// <summary>One statement as the handlers see it.</summary>
internal sealed class Statement
{
    public Statement(string sql, object?[]? parameters)
    {
        Sql = sql;
        Body = SqlText.StripLeadingComments(sql).Trim().TrimEnd(';').Trim();
        Keyword = SqlText.FirstWord(sql);
        Parameters = parameters;
    }

    /// <summary>The statement as sent (markers already "@pN" for prepared plans).</summary>
    public string Sql { get; }

    /// <summary>The statement without leading comments and the trailing ';'.</summary>
    public string Body { get; }

    /// <summary>First word, upper case.</summary>
    public string Keyword { get; }

    /// <summary>Values of "@p1".."@pN", or null when the statement came as plain text.</summary>
    public object?[]? Parameters { get; }

    /// <summary>Matches the body against a pattern (case-insensitive, '.' spans lines).</summary>
    public Match Match(string pattern) =>
        Regex.Match(Body, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
}

/// <summary>What one statement produced: rows, or a completion; plus notices.</summary>
internal sealed class StatementResult : IDisposable
{
    public ResultCursor? Rows { get; init; }

    /// <summary>Completion of a statement without rows (for rows: "30 n" is built from the rows read).</summary>
    public Completion Completion { get; init; } = Completion.Other();

    public bool IsEmptyQuery { get; init; }

    /// <summary>A cursor the statement declared: announced to the client with a CursorResponse.</summary>
    public string? CursorName { get; init; }

    public List<(string Severity, string Code, string Message)> Notices { get; } = new();

    public static StatementResult Done(Completion? c = null) => new() { Completion = c ?? Completion.Other() };

    public StatementResult WithNotice(string severity, string code, string message)
    {
        Notices.Add((severity, code, message));
        return this;
    }

    public void Dispose() => Rows?.Dispose();
}

internal sealed partial class SqlEngine : IDisposable
{
    private static readonly List<MethodInfo> Handlers = typeof(SqlEngine)
        .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
        .Select(m => (m, a: m.GetCustomAttribute<StatementHandlerAttribute>()))
        .Where(x => x.a != null)
        .OrderBy(x => x.a!.Order)
        .Select(x => x.m)
        .ToList();

    private readonly HashSet<ResultCursor> _live = new();
    private readonly OscarStandInServer _server;

    public SqlEngine(OscarStandInServer server, string user, string database)
    {
        _server = server;
        User = user;
        DatabaseName = string.IsNullOrEmpty(database) ? "OSRDB" : database.ToUpperInvariant();
        Connection = new SqliteConnection(server.ConnectionString);
        Connection.Open();
        using (var cmd = Connection.CreateCommand())
        {
            cmd.CommandText = $"PRAGMA busy_timeout = {server.BusyTimeoutMs}; PRAGMA foreign_keys = ON;";
            cmd.ExecuteNonQuery();
        }
        RegisterFunctions();
        CreateCatalogViews();
    }

    public SqliteConnection Connection { get; }

    public string User { get; }

    public string DatabaseName { get; }

    /// <summary>Strings on the wire are UTF-8 (the database encoding of the stand-in).</summary>
    public Encoding BackendEncoding { get; } = new UTF8Encoding(false);

    /// <summary>Session settings from SET statements, by upper-case name.</summary>
    public Dictionary<string, string> Settings { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The client's SET CLIENT_ENCODING (remembered; strings stay in the backend encoding).</summary>
    public string ClientEncoding { get; set; } = "UTF8";

    /// <summary>'T' inside a transaction, 'E' in a failed one, 'I' otherwise (the status byte of ReadyForQuery).</summary>
    public byte TransactionStatus => !InTransaction ? (byte)'I' : TransactionFailed ? (byte)'E' : (byte)'T';

    public bool InTransaction => SQLitePCL.raw.sqlite3_get_autocommit(Connection.Handle) == 0;

    /// <summary>Interrupts the statement running on this connection (safe from another thread).</summary>
    public void Interrupt()
    {
        var handle = Connection.Handle;
        if (handle != null) SQLitePCL.raw.sqlite3_interrupt(handle);
    }

    #region Running statements

    /// <summary>
    /// Runs a text of one or more statements, one result at a time; the caller writes and disposes
    /// each result before asking for the next. An error ends the script (it is thrown).
    /// </summary>
    public IEnumerable<StatementResult> ExecuteScript(string text)
    {
        var statements = SqlText.Split(text);
        if (statements.Count == 0)
        {
            yield return new StatementResult { IsEmptyQuery = true };
            yield break;
        }
        foreach (var s in statements) yield return Execute(s, null);
    }

    /// <summary>Runs one statement; parameters are the values of "@p1".."@pN".</summary>
    public StatementResult Execute(string sql, object?[]? parameters)
    {
        var st = new Statement(sql, parameters);
        if (st.Body.Length == 0) return new StatementResult { IsEmptyQuery = true };
        foreach (var handler in Handlers)
        {
            StatementResult? r;
            try
            {
                r = (StatementResult?)handler.Invoke(this, new object[] { st });
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (r != null) return r;
        }
        AutoBegin(st);
        return RunSqlite(st.Sql, parameters, st.Keyword);
    }

    /// <summary>Hands a statement to SQLite (after the Oscar-isms are rewritten).</summary>
    public StatementResult RunSqlite(string sql, object?[]? parameters, string? keyword = null)
    {
        keyword ??= SqlText.FirstWord(sql);
        MaterializeOpenResults();
        var text = Rewrite(sql);
        var cmd = Connection.CreateCommand();
        cmd.CommandText = text;
        BindParameters(cmd, text, parameters);
        SqliteDataReader reader;
        try
        {
            reader = cmd.ExecuteReader();
        }
        catch
        {
            cmd.Dispose();
            throw;
        }

        if (reader.FieldCount > 0)
        {
            try
            {
                var ahead = new List<object?[]>();
                if (reader.Read()) ahead.Add(ResultCursor.ReadRow(reader));
                var columns = DescribeColumns(reader, ahead.Count > 0 ? ahead[0] : null, sql);
                if (!IsReadOnly(keyword)) _server.BumpLsn();
                var cursor = ResultCursor.FromReader(columns, cmd, reader, ahead, c => _live.Remove(c));
                _live.Add(cursor);
                return new StatementResult { Rows = cursor };
            }
            catch
            {
                reader.Dispose();
                cmd.Dispose();
                throw;
            }
        }

        int changes;
        try
        {
            while (reader.NextResult()) { }
            changes = reader.RecordsAffected;
        }
        finally
        {
            reader.Dispose();
            cmd.Dispose();
        }
        if (!IsReadOnly(keyword)) _server.BumpLsn();
        return StatementResult.Done(CompletionFor(keyword, Math.Max(changes, 0)));
    }

    private Completion CompletionFor(string keyword, long changes) => keyword switch
    {
        "INSERT" or "REPLACE" => Completion.Insert(changes, SQLitePCL.raw.sqlite3_last_insert_rowid(Connection.Handle)),
        "UPDATE" => Completion.Update(changes),
        "DELETE" => Completion.Delete(changes),
        "SELECT" or "VALUES" => Completion.Select(0),
        _ => Completion.Other(),
    };

    private static bool IsReadOnly(string keyword) => keyword is "SELECT" or "VALUES" or "EXPLAIN" or "SHOW";

    private static readonly Regex AtParam = new(@"@p(\d+)\b", RegexOptions.CultureInvariant);

    private static void BindParameters(SqliteCommand cmd, string text, object?[]? parameters)
    {
        if (parameters == null) return;
        int max = parameters.Length;
        foreach (Match m in AtParam.Matches(text)) max = Math.Max(max, int.Parse(m.Groups[1].Value));
        for (int i = 1; i <= max; i++)
        {
            object? v = i <= parameters.Length ? parameters[i - 1] : null;
            cmd.Parameters.AddWithValue("@p" + i, v ?? DBNull.Value);
        }
    }

    /// <summary>With SET AUTOCOMMIT = FALSE every statement outside a transaction opens one.</summary>
    private void AutoBegin(Statement st)
    {
        if (Settings.TryGetValue("AUTOCOMMIT", out var ac) && IsFalse(ac) && !InTransaction
            && st.Keyword is not ("SAVEPOINT" or "RELEASE"))
        {
            using var cmd = Connection.CreateCommand();
            cmd.CommandText = "BEGIN";
            cmd.ExecuteNonQuery();
        }
    }

    internal static bool IsFalse(string v) => v.Trim().Trim('\'').ToUpperInvariant() is "FALSE" or "OFF" or "0" or "F" or "NO";

    /// <summary>Reads every open result into memory so that the connection is free for the next
    /// statement (a pending SQLite statement would block DROP, and ROLLBACK would abort it).</summary>
    public void MaterializeOpenResults()
    {
        foreach (var c in _live.ToList()) c.Materialize();
    }

    #endregion

    #region Rewrites of Oscar-isms

    private static readonly Regex InfoSchem = new(@"\bINFO_SCHEM\s*\.\s*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly Regex CurrentUser = new(@"\bCURRENT_USER\b(?!\s*\()", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>Rewrites (in code, never inside literals): "INFO_SCHEM.X" to the TEMP view "INFO_SCHEM_X",
    /// bare CURRENT_USER to the function call.</summary>
    public static string Rewrite(string sql) => SqlText.RewriteCode(StripSchemaQualifiers(sql), code =>
    {
        code = InfoSchem.Replace(code, "INFO_SCHEM_");
        code = CurrentUser.Replace(code, "CURRENT_USER()");
        return code;
    });

    #endregion

    #region Row descriptions

    private static readonly Regex FunctionLabel = new(@"^([A-Za-z_][A-Za-z0-9_]*)\s*\(.*\)$", RegexOptions.Singleline);
    private static readonly Regex IdentLabel = new(@"^[A-Za-z_][A-Za-z0-9_$]*$");

    /// <summary>
    /// Column descriptions of a SQLite result: table columns get the wire type of their declared
    /// type (with length/precision), names in upper case and schema PUBLIC; expressions get the type
    /// of the first row's value (text when there is none).
    /// </summary>
    private ColumnInfo[] DescribeColumns(SqliteDataReader reader, object?[]? firstRow, string sql)
    {
        DataTable? schema = null;
        try
        {
            schema = reader.GetSchemaTable();
        }
        catch (Exception)
        {
            // Without schema information every column is described from its values.
        }
        var columns = new ColumnInfo[reader.FieldCount];
        for (int i = 0; i < columns.Length; i++)
        {
            string label = reader.GetName(i);
            string baseTable = "", baseColumn = "";
            if (schema != null && i < schema.Rows.Count)
            {
                baseTable = schema.Rows[i]["BaseTableName"] as string ?? "";
                baseColumn = schema.Rows[i]["BaseColumnName"] as string ?? "";
            }
            var value = firstRow != null && i < firstRow.Length ? firstRow[i] : null;
            bool internalTable = baseTable.StartsWith("sqlite_", StringComparison.OrdinalIgnoreCase)
                                 || baseTable.StartsWith("pragma_", StringComparison.OrdinalIgnoreCase);
            if (baseTable.Length > 0 && baseColumn.Length > 0 && !internalTable)
            {
                var decl = DeclaredType(baseTable, baseColumn);
                columns[i] = new ColumnInfo
                {
                    Name = baseColumn.ToUpperInvariant(),
                    Label = LabelOf(label, sql),
                    Catalog = DatabaseName,
                    Schema = "PUBLIC",
                    Table = baseTable.ToUpperInvariant(),
                    Type = OscarTypes.FromDeclaredType(decl) ?? OscarTypes.FromValue(value),
                };
            }
            else
            {
                var shown = LabelOf(label, sql);
                columns[i] = new ColumnInfo { Name = shown, Label = shown, Type = CatalogColumnType(shown) ?? OscarTypes.FromValue(value) };
            }
        }
        return columns;
    }

    /// <summary>Label as an Oscar server shows it: unquoted names in upper case, "F(...)" as "F".</summary>
    private static string LabelOf(string label, string sql)
    {
        if (sql.Contains("\"" + label + "\"", StringComparison.Ordinal)) return label;
        var m = FunctionLabel.Match(label);
        if (m.Success) return m.Groups[1].Value.ToUpperInvariant();
        if (IdentLabel.IsMatch(label)) return label.ToUpperInvariant();
        return label;
    }

    /// <summary>Declared type of a table column as written in CREATE TABLE ("VARCHAR(20)").</summary>
    public string? DeclaredType(string table, string column)
    {
        using var cmd = Connection.CreateCommand();
        cmd.CommandText = "SELECT type FROM pragma_table_info(@t) WHERE name = @c COLLATE NOCASE";
        cmd.Parameters.AddWithValue("@t", table);
        cmd.Parameters.AddWithValue("@c", column);
        return cmd.ExecuteScalar() as string;
    }

    #endregion

    #region Errors

    private static readonly Regex SqliteMessage = new(@"^SQLite Error \d+: '(?<m>.*)'\.?$", RegexOptions.Singleline);

    /// <summary>The SQLSTATE-like code and the message of an exception that goes back to the client.</summary>
    public static (string Code, string Message) Describe(Exception e)
    {
        switch (e)
        {
            case OscarSqlException o:
                return (o.Code, o.Message);
            case SqliteException s:
            {
                var m = SqliteMessage.Match(s.Message);
                var msg = m.Success ? m.Groups["m"].Value : s.Message;
                string code = (s.SqliteErrorCode & 0xFF) switch
                {
                    9 => "57014",
                    19 when msg.Contains("UNIQUE", StringComparison.OrdinalIgnoreCase) || msg.Contains("PRIMARY KEY", StringComparison.OrdinalIgnoreCase) => "23505",
                    19 when msg.Contains("NOT NULL", StringComparison.OrdinalIgnoreCase) => "23502",
                    19 when msg.Contains("FOREIGN KEY", StringComparison.OrdinalIgnoreCase) => "23503",
                    19 when msg.Contains("CHECK", StringComparison.OrdinalIgnoreCase) => "23514",
                    19 => "23000",
                    5 or 6 => "55P03",
                    1 when msg.StartsWith("no such table", StringComparison.OrdinalIgnoreCase) => "42P01",
                    1 when msg.StartsWith("no such column", StringComparison.OrdinalIgnoreCase) => "42703",
                    1 when msg.StartsWith("no such function", StringComparison.OrdinalIgnoreCase) => "42883",
                    1 when msg.Contains("syntax error", StringComparison.OrdinalIgnoreCase) => "42601",
                    1 when msg.Contains("already exists", StringComparison.OrdinalIgnoreCase) => "42P07",
                    _ => "42000",
                };
                if (code == "57014") msg = "canceling statement due to user request";
                return (code, msg);
            }
            case InvalidOperationException when e.Message.Contains("parameter", StringComparison.OrdinalIgnoreCase):
                return ("07002", e.Message);
            default:
                return ("XX000", e.Message);
        }
    }

    #endregion

    public void Dispose()
    {
        foreach (var c in _live.ToList()) c.Dispose();
        DisposeCursors();
        Connection.Dispose();
    }

    /// <summary>Filled by the V1 cursor part.</summary>
    partial void DisposeCursors();
}
