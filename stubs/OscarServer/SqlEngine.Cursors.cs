// A stand-in for the Oscar database server, written for this project's tests and example.
// Named cursors of protocol V1 (ForwardsFetchDataReader): DECLARE name CURSOR FOR <sql>;
// OPEN name [USING v1, v2 ...] (literals the client formats, put in place of the markers);
// FETCH FORWARD n FROM name; CLOSE [SILENTLY] name; DEALLOCATE [SILENTLY] name.

using System.Text.RegularExpressions;

namespace OscarServer;

internal sealed partial class SqlEngine
{
    private sealed class DeclaredCursor
    {
        public required string Name { get; init; }
        public required string Sql { get; init; }
        public ResultCursor? Result { get; set; }
    }

    private readonly Dictionary<string, DeclaredCursor> _cursors = new(StringComparer.OrdinalIgnoreCase);

    private const string NamePattern = @"(?<name>""(?:[^""]|"""")+""|[^\s;]+)";

    partial void DisposeCursors()
    {
        foreach (var c in _cursors.Values) c.Result?.Dispose();
        _cursors.Clear();
    }

    [StatementHandler(30)]
    private StatementResult? HandleDeclare(Statement st)
    {
        if (st.Keyword != "DECLARE") return null;
        var m = st.Match(@"^DECLARE\s+" + NamePattern + @"\s+(?:BINARY\s+)?(?:INSENSITIVE\s+)?(?:NO\s+)?(?:SCROLL\s+)?CURSOR\s+(?:WITH(?:OUT)?\s+HOLD\s+)?FOR\s+(?<sql>.+)$");
        if (!m.Success) return null;
        string name = SqlText.Unquote(m.Groups["name"].Value);
        if (_cursors.Remove(name, out var old)) old.Result?.Dispose();
        _cursors[name] = new DeclaredCursor { Name = name, Sql = m.Groups["sql"].Value };
        return new StatementResult { CursorName = name };
    }

    [StatementHandler(31)]
    private StatementResult? HandleOpen(Statement st)
    {
        if (st.Keyword != "OPEN") return null;
        var m = st.Match(@"^OPEN\s+" + NamePattern + @"(?:\s+USING\s+(?<args>.*))?$");
        if (!m.Success) return null;
        var cursor = FindCursor(m.Groups["name"].Value, silently: false)!;
        var args = m.Groups["args"].Success ? SqlText.SplitList(m.Groups["args"].Value) : new List<string>();
        OpenCursor(cursor, args);
        return StatementResult.Done();
    }

    private void OpenCursor(DeclaredCursor cursor, List<string> args)
    {
        cursor.Result?.Dispose();
        cursor.Result = null;
        var sql = SqlText.RewriteMarkers(cursor.Sql, out _);
        sql = SqlText.RewriteCode(sql, code => Regex.Replace(code, @"@p(\d+)\b", mm =>
        {
            int i = int.Parse(mm.Groups[1].Value) - 1;
            return i < args.Count ? args[i] : "NULL";
        }));
        var result = RunSqlite(sql, null);
        cursor.Result = result.Rows ?? ResultCursor.FromRows(Array.Empty<ColumnInfo>(), Array.Empty<object?[]>());
    }

    [StatementHandler(32)]
    private StatementResult? HandleFetch(Statement st)
    {
        if (st.Keyword != "FETCH") return null;
        // Only forward movement is matched: a FETCH with BACKWARD, PRIOR, ABSOLUTE or RELATIVE
        // gets null here and falls through to the other handlers, and the SCROLL that DECLARE
        // accepts adds no backward fetch, unlike PostgreSQL-style scrollable cursors.
        var m = st.Match(@"^FETCH\s+(?:(?<dir>FORWARD|NEXT|ALL)\s+)?(?:(?<count>\d+|ALL)\s+)?(?:FROM|IN)\s+" + NamePattern + "$");
        if (!m.Success) return null;
        var cursor = FindCursor(m.Groups["name"].Value, silently: false)!;
        if (cursor.Result == null) OpenCursor(cursor, new List<string>());
        long count = 1;
        if (m.Groups["count"].Success)
            count = m.Groups["count"].Value.Equals("ALL", StringComparison.OrdinalIgnoreCase) ? long.MaxValue : long.Parse(m.Groups["count"].Value);
        else if (m.Groups["dir"].Value.Equals("ALL", StringComparison.OrdinalIgnoreCase))
            count = long.MaxValue;
        else if (m.Groups["dir"].Value.Equals("FORWARD", StringComparison.OrdinalIgnoreCase))
            count = 1;

        var rows = new List<object?[]>();
        while (rows.Count < count && cursor.Result!.TryNext(out var row)) rows.Add(row);
        return new StatementResult { Rows = ResultCursor.FromRows(cursor.Result!.Columns, rows) };
    }

    [StatementHandler(33)]
    private StatementResult? HandleClose(Statement st)
    {
        if (st.Keyword != "CLOSE") return null;
        var m = st.Match(@"^CLOSE\s+(?<silently>SILENTLY\s+)?" + NamePattern + "$");
        if (!m.Success) return null;
        if (m.Groups["name"].Value.Equals("ALL", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var c in _cursors.Values) { c.Result?.Dispose(); c.Result = null; }
            return StatementResult.Done();
        }
        var cursor = FindCursor(m.Groups["name"].Value, m.Groups["silently"].Success);
        if (cursor != null)
        {
            cursor.Result?.Dispose();
            cursor.Result = null;
        }
        return StatementResult.Done();
    }

    [StatementHandler(34)]
    private StatementResult? HandleDeallocate(Statement st)
    {
        if (st.Keyword != "DEALLOCATE") return null;
        var m = st.Match(@"^DEALLOCATE\s+(?<silently>SILENTLY\s+)?(?:PREPARE\s+)?" + NamePattern + "$");
        if (!m.Success) return null;
        string name = SqlText.Unquote(m.Groups["name"].Value);
        if (name.Equals("ALL", StringComparison.OrdinalIgnoreCase))
        {
            DisposeCursors();
            Plans.Clear();
            return StatementResult.Done();
        }
        bool found = false;
        if (_cursors.Remove(name, out var cursor))
        {
            cursor.Result?.Dispose();
            found = true;
        }
        found |= Plans.Remove(name);
        if (!found && !m.Groups["silently"].Success)
            throw new OscarSqlException("26000", $"prepared statement or cursor \"{name}\" does not exist");
        return StatementResult.Done();
    }

    private DeclaredCursor? FindCursor(string rawName, bool silently)
    {
        string name = SqlText.Unquote(rawName);
        if (_cursors.TryGetValue(name, out var c)) return c;
        if (silently) return null;
        throw new OscarSqlException("34000", $"cursor \"{name}\" does not exist");
    }
}
