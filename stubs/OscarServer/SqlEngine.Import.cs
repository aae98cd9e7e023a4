// A stand-in for the Oscar database server, written for this project's tests and example.
// The SQL side of bulk import (Session.Import.cs): the INSERT BULK header resolved against the
// table, and the rows (text values as the client's import handler writes them) converted by each
// column's declared type and inserted all or none. Also the schema names the import handler uses:
// the stand-in keeps every table in its one schema PUBLIC, which is also each user's own schema,
// so "TABLE_SCHEM = CURRENT_USER" / "NSPNAME = CURRENT_USER" mean PUBLIC and a "PUBLIC." or
// "<user>." qualifier in front of a table name is dropped.

using System.Globalization;
using System.Text.RegularExpressions;

namespace OscarServer;

/// <summary>The target of one import: the SQLite table and the header's columns with their declared types.</summary>
internal sealed record ImportTarget(string Table, List<(string Name, string? DeclaredType)> Columns);

internal sealed partial class SqlEngine
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private const string Ident = @"(?:""(?:[^""]|"""")+""|[A-Za-z_][A-Za-z0-9_$]*)";

    private static readonly Regex BulkHeader = new(
        @"^INSERT\s+BULK\s+(?:(?<schema>" + Ident + @")\s*\.\s*)?(?<table>" + Ident + @")\s*\(",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex BulkColumn = new(@"^(?<name>" + Ident + @")\s+(?<type>\S.*)$", RegexOptions.Singleline | RegexOptions.CultureInvariant);

    private static readonly Regex UserSchemaTest = new(@"\b(?<col>TABLE_SCHEM|NSPNAME)\s*=\s*CURRENT_USER\b(?!\s*\()",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>Computed catalog columns that are int4 on an Oscar server (the import handler casts them to int).</summary>
    private static readonly HashSet<string> CatalogInt4Columns = new(StringComparer.OrdinalIgnoreCase) { "COLUMN_SIZE", "DECIMAL_DIGITS" };

    /// <summary>Wire type of an expression column named like a catalog column, else null.</summary>
    private static WireType? CatalogColumnType(string label) => CatalogInt4Columns.Contains(label) ? WireType.Of(Oid.Int4) : null;

    private Regex? _schemaQualifier;

    /// <summary>"PUBLIC." or "&lt;user&gt;." in front of a name (not after another name or a dot).</summary>
    private Regex SchemaQualifier => _schemaQualifier ??= new(
        @"(?<![\w$.""])(?:PUBLIC|" + Regex.Escape(User) + @")\s*\.\s*(?=[A-Za-z_""])",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex CatalogView = new(@"\bINFO_SCHEM\s*\.\s*(?<view>[A-Za-z_][A-Za-z0-9_]*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Statements naming the user's schema run with it replaced by the stand-in's one schema; a
    /// column qualified by the bare name of a catalog view ("sys_class.oid" beside
    /// "FROM INFO_SCHEM.sys_class") is qualified by the view's SQLite name.
    /// </summary>
    [StatementHandler(90)]
    private StatementResult? HandleSchemaNames(Statement st)
    {
        var views = CatalogView.Matches(st.Sql).Select(v => v.Groups["view"].Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var sql = SqlText.RewriteCode(st.Sql, code =>
        {
            code = SchemaQualifier.Replace(UserSchemaTest.Replace(code, "${col} = 'PUBLIC'"), "");
            foreach (var view in views)
                code = Regex.Replace(code, @"(?<![\w$.])" + view + @"(?=\s*\.\s*[A-Za-z_])", "INFO_SCHEM_" + view, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            return code;
        });
        if (sql == st.Sql) return null;
        AutoBegin(st);
        return RunSqlite(sql, st.Parameters, st.Keyword);
    }

    /// <summary>
    /// Resolves "INSERT BULK [schema.]table (col type, ...)[hint]": the table must exist and every
    /// column must be one of its columns, named once. The hint is accepted and not used.
    /// </summary>
    public ImportTarget PrepareImport(string header)
    {
        var m = BulkHeader.Match(header);
        if (!m.Success) throw OscarSqlException.Syntax("syntax error in INSERT BULK: " + header);
        if (m.Groups["schema"].Success)
        {
            string schema = SqlText.Unquote(m.Groups["schema"].Value);
            if (!schema.Equals("PUBLIC", StringComparison.OrdinalIgnoreCase) && !schema.Equals(User, StringComparison.OrdinalIgnoreCase))
                throw new OscarSqlException("3F000", $"schema \"{schema}\" does not exist");
        }
        string tableName = SqlText.Unquote(m.Groups["table"].Value);

        int open = m.Index + m.Length - 1, depth = 0, close = -1;
        for (int i = open; i < header.Length && close < 0; i++)
        {
            if (header[i] == '(') depth++;
            else if (header[i] == ')' && --depth == 0) close = i;
        }
        if (close < 0) throw OscarSqlException.Syntax("syntax error in INSERT BULK: missing ')'");

        string table;
        using (var cmd = Connection.CreateCommand())
        {
            cmd.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = @t COLLATE NOCASE " +
                              "UNION ALL SELECT name FROM temp.sqlite_master WHERE type = 'table' AND name = @t COLLATE NOCASE";
            cmd.Parameters.AddWithValue("@t", tableName);
            table = cmd.ExecuteScalar() as string ?? throw new OscarSqlException("42P01", $"relation \"{tableName}\" does not exist");
        }

        var columns = new List<(string Name, string? DeclaredType)>();
        foreach (var item in SqlText.SplitList(header.Substring(open + 1, close - open - 1)))
        {
            var c = BulkColumn.Match(item);
            if (!c.Success) throw OscarSqlException.Syntax("syntax error in INSERT BULK column: " + item);
            string name = SqlText.Unquote(c.Groups["name"].Value);
            using var cmd = Connection.CreateCommand();
            cmd.CommandText = "SELECT name, type FROM pragma_table_info(@t) WHERE name = @c COLLATE NOCASE";
            cmd.Parameters.AddWithValue("@t", table);
            cmd.Parameters.AddWithValue("@c", name);
            using var reader = cmd.ExecuteReader();
            if (!reader.Read()) throw new OscarSqlException("42703", $"column \"{name}\" of relation \"{tableName}\" does not exist");
            string column = reader.GetString(0);
            if (columns.Exists(x => x.Name.Equals(column, StringComparison.OrdinalIgnoreCase)))
                throw new OscarSqlException("42701", $"column \"{name}\" specified more than once");
            columns.Add((column, reader.IsDBNull(1) ? null : reader.GetString(1)));
        }
        if (columns.Count == 0) throw OscarSqlException.Syntax("syntax error in INSERT BULK: no columns");
        return new ImportTarget(table, columns);
    }

    /// <summary>Inserts the rows all or none (inside a savepoint); returns the last row id.</summary>
    public long ImportRows(ImportTarget target, List<byte[]?[]> rows)
    {
        MaterializeOpenResults();
        AutoBegin(new Statement("INSERT", null));
        var types = target.Columns.Select(c => OscarTypes.FromDeclaredType(c.DeclaredType) ?? WireType.Of(Oid.Text)).ToArray();
        Exec("SAVEPOINT oscar_import");
        try
        {
            using var cmd = Connection.CreateCommand();
            cmd.CommandText = $"INSERT INTO \"{target.Table.Replace("\"", "\"\"")}\" (" +
                              string.Join(", ", target.Columns.Select(c => "\"" + c.Name.Replace("\"", "\"\"") + "\"")) + ") VALUES (" +
                              string.Join(", ", target.Columns.Select((_, i) => "@p" + (i + 1))) + ")";
            cmd.CommandTimeout = 0;
            var parameters = target.Columns.Select((_, i) => cmd.Parameters.Add(new Microsoft.Data.Sqlite.SqliteParameter("@p" + (i + 1), null))).ToArray();
            foreach (var row in rows)
            {
                for (int i = 0; i < parameters.Length; i++)
                    parameters[i].Value = ImportValue(types[i], row[i]) ?? DBNull.Value;
                cmd.ExecuteNonQuery();
            }
            Exec("RELEASE oscar_import");
        }
        catch
        {
            Exec("ROLLBACK TO oscar_import");
            Exec("RELEASE oscar_import");
            throw;
        }
        _server.BumpLsn();
        return SQLitePCL.raw.sqlite3_last_insert_rowid(Connection.Handle);
    }

    private void Exec(string sql)
    {
        using var cmd = Connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    /// <summary>One imported value in the form SQLite keeps for the column type (as ValueCodec reads it back).</summary>
    private object? ImportValue(WireType type, byte[]? data)
    {
        if (data == null) return null;
        switch (type.Oid)
        {
            case Oid.Bytea: case Oid.Binary: case Oid.VarBinary: case Oid.Blob:
                return data;
        }
        string text = BackendEncoding.GetString(data);
        switch (type.Oid)
        {
            case Oid.Int2: case Oid.Int4: case Oid.Int8: case Oid.TinyInt:
                if (long.TryParse(text.Trim(), NumberStyles.Integer, Inv, out var l)) return l;
                throw new OscarSqlException("22P02", $"invalid input syntax for type integer: \"{text}\"");
            case Oid.Float4: case Oid.Float8: case Oid.Numeric:
                if (decimal.TryParse(text.Trim(), NumberStyles.Float, Inv, out var d))
                    return d == decimal.Truncate(d) && Math.Abs(d) <= long.MaxValue ? (object)(long)d : (double)d;
                if (double.TryParse(text.Trim(), NumberStyles.Float, Inv, out var f)) return f;
                throw new OscarSqlException("22P02", $"invalid input syntax for type numeric: \"{text}\"");
            case Oid.Bool:
                return ValueCodec.ToBool(text) ? 1L : 0L;
            case Oid.Date:
                return ValueCodec.FormatDate(ValueCodec.ParseDateTime(text, out _));
            case Oid.Timestamp:
                return ValueCodec.FormatTimestamp(ValueCodec.ParseDateTime(text, out _));
            case Oid.TimestampTz:
            {
                var t = ValueCodec.ParseDateTime(text, out var offset);
                return ValueCodec.FormatTimestamp(t) + ValueCodec.FormatOffset(offset ?? TimeSpan.Zero);
            }
            case Oid.Time:
                return ValueCodec.FormatTime(ValueCodec.ParseTime(text, out _));
            case Oid.TimeTz:
            {
                var t = ValueCodec.ParseTime(text, out var offset);
                return ValueCodec.FormatTime(t) + ValueCodec.FormatOffset(offset ?? TimeSpan.Zero);
            }
            case Oid.VarChar: case Oid.BpChar:
                int length = type.TypeMod >= 4 ? type.TypeMod - 4 : -1;
                if (length >= 0 && text.Length > length)
                    throw new OscarSqlException("22001", $"value too long for type character varying({length}): \"{text}\"");
                return text;
            default:
                return text;
        }
    }
}
