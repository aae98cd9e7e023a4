// A stand-in for the Oscar database server, written for this project's tests and example.
// The functions SQLite lacks (VERSION(), STRPOS(a,b), CURRENT_USER) and the catalog the client
// queries under INFO_SCHEM: per-connection TEMP views over SQLite's own catalog, names upper case.

namespace OscarServer;

internal sealed partial class SqlEngine
{
    /// <summary>OID of the only namespace, PUBLIC.</summary>
    public const int PublicNamespaceOid = 2200;

    /// <summary>ENCODING of V_SYS_DATABASE: the client's BackendEncodingType value of UTF8.</summary>
    public const int Utf8EncodingId = 6;

    private void RegisterFunctions()
    {
        string version = _server.Options.VersionText;
        string user = User;
        Connection.CreateFunction("VERSION", () => version, isDeterministic: true);
        Connection.CreateFunction("CURRENT_USER", () => user, isDeterministic: true);
        // BFILENAME ignores its directory argument and returns only the file name, where the
        // Oracle-style function returns a locator for the file in that directory.
        Connection.CreateFunction("BFILENAME", (string? directory, string? name) => name, isDeterministic: true);
        Connection.CreateFunction("STRPOS", (string? s, string? sub) =>
            s == null || sub == null ? (long?)null : s.IndexOf(sub, StringComparison.Ordinal) + 1, isDeterministic: true);
        Connection.CreateFunction("OSCAR_COLUMN_SIZE", (string? t) => (long?)OscarTypes.ColumnSize(t), isDeterministic: true);
        Connection.CreateFunction("OSCAR_DECIMAL_DIGITS", (string? t) => (long?)OscarTypes.DecimalDigits(t), isDeterministic: true);
        Connection.CreateFunction("OSCAR_TYPE_OID", (string? t) => (long?)OscarTypes.FromDeclaredType(t)?.Oid, isDeterministic: true);
        Connection.CreateFunction("OSCAR_TYPE_NAME", (string? t) =>
        {
            var w = OscarTypes.FromDeclaredType(t);
            return w == null ? t : OscarTypes.NameOf(w.Value.Oid);
        }, isDeterministic: true);
    }

    /// <summary>User tables and views (main schema) plus the connection's own TEMP tables.</summary>
    private const string Relations =
        "(SELECT rowid AS relid, name, type FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' " +
        " UNION ALL SELECT -rowid AS relid, name, type FROM temp.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\')";

    private void CreateCatalogViews()
    {
        string db = DatabaseName.Replace("'", "''");
        string[] views =
        {
            $"CREATE TEMP VIEW INFO_SCHEM_V_SYS_DATABASE AS SELECT '{db}' AS DATABASE_NAME, {Utf8EncodingId} AS ENCODING, 'UTF8' AS ENCODING_NAME",

            "CREATE TEMP VIEW INFO_SCHEM_V_SYS_TABLES AS SELECT '" + db + "' AS TABLE_CAT, 'PUBLIC' AS TABLE_SCHEM, upper(m.name) AS TABLE_NAME, " +
            "CASE m.type WHEN 'view' THEN 'VIEW' ELSE 'TABLE' END AS TABLE_TYPE FROM " + Relations + " m",

            "CREATE TEMP VIEW INFO_SCHEM_V_SYS_COLUMNS AS SELECT '" + db + "' AS TABLE_CAT, 'PUBLIC' AS TABLE_SCHEM, upper(m.name) AS TABLE_NAME, " +
            "upper(p.name) AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEF, " +
            "CASE WHEN p.\"notnull\" <> 0 OR p.pk > 0 THEN 0 ELSE 1 END AS NULLABLE, " +
            "OSCAR_COLUMN_SIZE(p.type) AS COLUMN_SIZE, OSCAR_DECIMAL_DIGITS(p.type) AS DECIMAL_DIGITS, " +
            "OSCAR_TYPE_OID(p.type) AS DATA_TYPE, OSCAR_TYPE_NAME(p.type) AS TYPE_NAME " +
            "FROM " + Relations + " m JOIN pragma_table_info(m.name) p",

            "CREATE TEMP VIEW INFO_SCHEM_V_SYS_PRIMARY_KEYS AS SELECT '" + db + "' AS TABLE_CAT, 'PUBLIC' AS TABLE_SCHEM, upper(m.name) AS TABLE_NAME, " +
            "upper(p.name) AS COLUMN_NAME, p.pk AS KEY_SEQ, 'PK_' || upper(m.name) AS PK_NAME " +
            "FROM " + Relations + " m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND p.pk > 0",

            $"CREATE TEMP VIEW INFO_SCHEM_SYS_NAMESPACE AS SELECT {PublicNamespaceOid} AS OID, 'PUBLIC' AS NSPNAME",

            "CREATE TEMP VIEW INFO_SCHEM_SYS_CLASS AS SELECT 16384 + m.relid AS OID, upper(m.name) AS RELNAME, " +
            "CASE m.type WHEN 'view' THEN 'v' ELSE 'r' END AS RELKIND, " + PublicNamespaceOid + " AS RELNAMESPACE FROM " + Relations + " m",

            "CREATE TEMP VIEW DUAL AS SELECT 'X' AS DUMMY",
        };
        foreach (var v in views)
        {
            using var cmd = Connection.CreateCommand();
            cmd.CommandText = v;
            cmd.ExecuteNonQuery();
        }
    }
}
