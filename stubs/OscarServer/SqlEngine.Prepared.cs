// A stand-in for the Oscar database server, written for this project's tests and example.
// Prepared plans: the SQL after "PREPARE <name> AS " kept under the plan name (a re-PREPARE of a
// known name replaces it), executed with the bind values of the prepare/execute/batch requests,
// and described to the client by a ParamInfoPacket (parameter types are taken from the column a
// marker is compared with or inserted into, else from the bind type the client sent).

using System.Text.RegularExpressions;

namespace OscarServer;

internal sealed class PreparedPlan
{
    public required string Name { get; init; }

    /// <summary>The statement as the client wrote it (markers '?', ':name', '$n').</summary>
    public required string OriginalSql { get; init; }

    /// <summary>The statement with the markers as "@p1".."@pN".</summary>
    public required string Sql { get; init; }

    public required List<Marker> Markers { get; init; }

    public string Keyword => SqlText.FirstWord(OriginalSql);

    /// <summary>Number of bind values one execution takes.</summary>
    public int ParameterCount => Markers.Count == 0 ? 0 : Markers.Max(m => m.Index);
}

internal sealed partial class SqlEngine
{
    private static readonly Regex PrepareRe = new(@"^\s*PREPARE\s+(?<name>""[^""]+""|[\w$]+)\s*(?:\([^)]*\)\s*)?AS(?:\s+DO)?\s+(?<sql>.+)$",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

    /// <summary>Prepared plans of the session, by name (case-insensitive).</summary>
    public Dictionary<string, PreparedPlan> Plans { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Parses "PREPARE name AS sql" and keeps the plan (replacing one of the same name).
    /// A text without PREPARE is kept under the given name as it is.</summary>
    public PreparedPlan Prepare(string planName, string text)
    {
        _server.CountPrepare();
        var body = SqlText.StripLeadingComments(text).Trim();
        var m = PrepareRe.Match(body);
        string name = planName;
        string sql = body;
        if (m.Success)
        {
            name = SqlText.Unquote(m.Groups["name"].Value);
            sql = m.Groups["sql"].Value;
        }
        if (string.IsNullOrEmpty(name)) name = planName;
        sql = sql.Trim().TrimEnd(';').Trim();
        var rewritten = SqlText.RewriteMarkers(sql, out var markers);
        var plan = new PreparedPlan { Name = name, OriginalSql = sql, Sql = rewritten, Markers = markers };
        Plans[name] = plan;
        if (!string.Equals(name, planName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(planName))
            Plans[planName] = plan;
        return plan;
    }

    public PreparedPlan GetPlan(string name)
    {
        if (Plans.TryGetValue(name, out var plan)) return plan;
        throw new OscarSqlException("26000", $"prepared statement \"{name}\" does not exist");
    }

    /// <summary>PREPARE sent as plain text (QueryV2): the plan is kept, nothing runs.</summary>
    [StatementHandler(40)]
    private StatementResult? HandlePrepare(Statement st)
    {
        if (st.Keyword != "PREPARE" || st.Parameters != null) return null;
        if (!PrepareRe.IsMatch(st.Body)) return null;
        Prepare("", st.Body);
        return StatementResult.Done();
    }

    /// <summary>The bind values of execution <paramref name="row"/> (0 for a single execution) as SQLite values.</summary>
    public object?[] DecodeBinds(PreparedPlan plan, Binds binds, int row)
    {
        int n = plan.ParameterCount;
        if (n == 0 && row == 0) n = binds.Values.Length;
        var values = new object?[n];
        for (int j = 0; j < n; j++)
        {
            int k = row * n + j;
            values[j] = k < binds.Values.Length ? ValueCodec.DecodeBind(binds.TypeOf(k), binds.Values[k], BackendEncoding) : null;
        }
        return values;
    }

    /// <summary>
    /// Runs a plan once per row of bind values (array binding). The rows run inside a savepoint,
    /// so a failing row leaves none of them applied. The completion carries the summed row count.
    /// </summary>
    public Completion ExecuteBatch(PreparedPlan plan, Binds binds, int rowCount)
    {
        AutoBegin(new Statement(plan.Sql, null));
        MaterializeOpenResults();
        RunControl("SAVEPOINT oscar_standin_batch");
        long total = 0, lastRowId = 0;
        try
        {
            for (int row = 0; row < rowCount; row++)
            {
                using var r = Execute(plan.Sql, DecodeBinds(plan, binds, row));
                if (r.Rows != null)
                {
                    while (r.Rows.TryNext(out _)) { }
                    total += r.Rows.RowsRead;
                }
                else
                {
                    total += r.Completion.Count;
                    if (r.Completion.LastRowId != 0) lastRowId = r.Completion.LastRowId;
                }
            }
            RunControl("RELEASE oscar_standin_batch");
        }
        catch
        {
            try
            {
                RunControl("ROLLBACK TO oscar_standin_batch");
                RunControl("RELEASE oscar_standin_batch");
            }
            catch (Exception)
            {
                // The original error is the one the client needs to see.
            }
            throw;
        }
        return plan.Keyword switch
        {
            "INSERT" or "REPLACE" => Completion.Insert(total, lastRowId),
            "UPDATE" => Completion.Update(total),
            "DELETE" => Completion.Delete(total),
            "SELECT" or "WITH" or "VALUES" => Completion.Select(total),
            _ => Completion.Other(),
        };
    }

    private void RunControl(string sql)
    {
        using var cmd = Connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    #region Parameter description

    private static readonly Regex ComparedColumn = new(
        @"(?:(?<tbl>""?[A-Za-z_][\w$]*""?)\s*\.\s*)?(?<col>""?[A-Za-z_][\w$]*""?)\s*(?:=|<>|!=|<=|>=|<|>|\bLIKE\b|\bIN\s*\((?:[^()]*,)?)\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex ComparedColumnAfter = new(
        @"^\s*(?:=|<>|!=|<=|>=|<|>)\s*(?:(?<tbl>""?[A-Za-z_][\w$]*""?)\s*\.\s*)?(?<col>""?[A-Za-z_][\w$]*""?)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex TableRefs = new(
        @"\b(?:FROM|JOIN|UPDATE|INTO)\s+(?<t>(?:""?[A-Za-z_][\w$]*""?\s*\.\s*)?""?[A-Za-z_][\w$]*""?)(?:\s+(?:AS\s+)?(?<alias>(?!WHERE\b|SET\b|VALUES\b|ON\b|JOIN\b|INNER\b|LEFT\b|RIGHT\b|ORDER\b|GROUP\b|LIMIT\b|USING\b|SELECT\b|DEFAULT\b)[A-Za-z_][\w$]*))?",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex InsertRe = new(
        @"^\s*(?:INSERT|REPLACE)\s+(?:OR\s+\w+\s+)?INTO\s+(?<t>(?:""?[A-Za-z_][\w$]*""?\s*\.\s*)?""?[A-Za-z_][\w$]*""?)\s*(?:\((?<cols>[^)]*)\))?\s*VALUES\s*\(",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

    /// <summary>Describes the parameters of a plan for the ParamInfoPacket.</summary>
    public List<ParamDescriptor> DescribeParameters(PreparedPlan plan, Binds binds)
    {
        var sql = Rewrite(plan.OriginalSql);
        // Markers keep their positions through Rewrite only when it changed nothing in front of
        // them; locate them again in the rewritten text.
        SqlText.RewriteMarkers(sql, out var markers);
        var tables = new List<(string Table, string? Alias)>();
        foreach (Match t in TableRefs.Matches(sql))
        {
            var name = t.Groups["t"].Value;
            int dot = name.LastIndexOf('.');
            if (dot >= 0) name = name.Substring(dot + 1);
            tables.Add((SqlText.Unquote(name.Trim()), t.Groups["alias"].Success ? t.Groups["alias"].Value : null));
        }
        var insertColumns = InsertTargets(sql);

        var result = new List<ParamDescriptor>();
        foreach (var marker in markers)
        {
            WireType? type = null;
            short columnIndex = 0;
            string? table = null, column = null;

            if (insertColumns.TryGetValue(marker.Position, out var target))
            {
                (table, column) = target;
            }
            else
            {
                var before = ComparedColumn.Match(sql.Substring(0, marker.Position));
                var after = before.Success ? before : ComparedColumnAfter.Match(sql.Substring(MarkerEnd(sql, marker.Position)));
                if (after.Success)
                {
                    column = SqlText.Unquote(after.Groups["col"].Value);
                    var qualifier = after.Groups["tbl"].Success ? SqlText.Unquote(after.Groups["tbl"].Value) : null;
                    table = tables.Where(t => qualifier == null
                                              || string.Equals(t.Alias, qualifier, StringComparison.OrdinalIgnoreCase)
                                              || string.Equals(t.Table, qualifier, StringComparison.OrdinalIgnoreCase))
                                  .Select(t => t.Table)
                                  .FirstOrDefault(t => ColumnOrdinal(t, column) > 0);
                }
            }

            if (table != null && column != null)
            {
                int ordinal = ColumnOrdinal(table, column);
                if (ordinal > 0)
                {
                    columnIndex = (short)ordinal;
                    type = OscarTypes.FromDeclaredType(DeclaredType(table, column));
                }
            }

            if (type == null)
            {
                int k = marker.Index - 1;
                object? decoded = null;
                if (k < binds.Values.Length)
                {
                    try { decoded = ValueCodec.DecodeBind(binds.TypeOf(k), binds.Values[k], BackendEncoding); }
                    catch (Exception) { decoded = null; }
                }
                type = k < binds.Types.Length || k < binds.Values.Length ? OscarTypes.FromBind(binds.TypeOf(k), decoded) : WireType.Of(Oid.Text);
            }
            result.Add(new ParamDescriptor(marker.Name, type.Value, ColumnIndex: columnIndex));
        }
        return result;
    }

    private static int MarkerEnd(string sql, int position)
    {
        int i = position + 1;
        while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_')) i++;
        return i;
    }

    /// <summary>1-based position of a column in a table or view, 0 when there is none.</summary>
    private int ColumnOrdinal(string table, string column)
    {
        using var cmd = Connection.CreateCommand();
        cmd.CommandText = "SELECT cid + 1 FROM pragma_table_info(@t) WHERE name = @c COLLATE NOCASE";
        cmd.Parameters.AddWithValue("@t", table);
        cmd.Parameters.AddWithValue("@c", column);
        return cmd.ExecuteScalar() is long l ? (int)l : 0;
    }

    /// <summary>For INSERT ... VALUES (...): the position of each marker that is a whole value, with its target column.</summary>
    private Dictionary<int, (string Table, string Column)> InsertTargets(string sql)
    {
        var map = new Dictionary<int, (string, string)>();
        var m = InsertRe.Match(sql);
        if (!m.Success) return map;
        var tableName = m.Groups["t"].Value;
        int dot = tableName.LastIndexOf('.');
        string table = SqlText.Unquote((dot >= 0 ? tableName.Substring(dot + 1) : tableName).Trim());
        List<string> columns;
        if (m.Groups["cols"].Success)
        {
            columns = m.Groups["cols"].Value.Split(',').Select(c => SqlText.Unquote(c.Trim())).ToList();
        }
        else
        {
            columns = new List<string>();
            using var cmd = Connection.CreateCommand();
            cmd.CommandText = "SELECT name FROM pragma_table_info(@t) ORDER BY cid";
            cmd.Parameters.AddWithValue("@t", table);
            using var r = cmd.ExecuteReader();
            while (r.Read()) columns.Add(r.GetString(0));
        }

        // Walk the VALUES tuples: top-level items, skipping quoted text.
        int i = m.Index + m.Length;
        int item = 0, depth = 0, itemStart = i;
        void EndItem(int end)
        {
            var text = sql.Substring(itemStart, end - itemStart);
            var trimmed = text.Trim();
            if (item < columns.Count && Regex.IsMatch(trimmed, @"^(\?\d*|:[A-Za-z_]\w*|\$\d+)$"))
                map[itemStart + text.IndexOf(trimmed, StringComparison.Ordinal)] = (table, columns[item]);
        }
        while (i < sql.Length)
        {
            char c = sql[i];
            if (c == '\'' || c == '"')
            {
                int j = i + 1;
                while (j < sql.Length)
                {
                    if (sql[j] == c)
                    {
                        if (j + 1 < sql.Length && sql[j + 1] == c) { j += 2; continue; }
                        break;
                    }
                    j++;
                }
                i = j + 1;
                continue;
            }
            if (c == '(') depth++;
            else if (c == ')')
            {
                if (depth == 0)
                {
                    EndItem(i);
                    // Another tuple may follow: ", (".
                    var next = Regex.Match(sql.Substring(i + 1), @"^\s*,\s*\(");
                    if (!next.Success) break;
                    i += 1 + next.Length;
                    item = 0;
                    itemStart = i;
                    continue;
                }
                depth--;
            }
            else if (c == ',' && depth == 0)
            {
                EndItem(i);
                item++;
                itemStart = i + 1;
            }
            i++;
        }
        return map;
    }

    #endregion
}
