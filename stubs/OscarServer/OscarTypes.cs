// A stand-in for the Oscar database server, written for this project's tests and example.
// Type OIDs of the wire protocol (PROTOCOL.md, "Type OIDs") and the mapping of SQLite declared
// column types onto them.

using System.Text.RegularExpressions;

namespace OscarServer;

/// <summary>Type OIDs the client's type mapping knows.</summary>
internal static class Oid
{
    public const int Bool = 16;
    public const int Bytea = 17;
    public const int Int8 = 20;
    public const int Int2 = 21;
    public const int Int4 = 23;
    public const int Text = 25;
    public const int Float4 = 700;
    public const int Float8 = 701;
    public const int BpChar = 1042;
    public const int VarChar = 1043;
    public const int Date = 1082;
    public const int Time = 1083;
    public const int Timestamp = 1114;
    public const int TimestampTz = 1184;
    public const int Interval = 1186;
    public const int TimeTz = 1266;
    public const int Bit = 1560;
    public const int VarBit = 1562;
    public const int Numeric = 1700;
    public const int TinyInt = 2000;
    public const int Binary = 2001;
    public const int VarBinary = 2002;
    public const int Clob = 2003;
    public const int Blob = 2004;
    public const int BFile = 2005;
    public const int IntervalYtm = 2006;
    public const int IntervalDts = 2007;
}

/// <summary>Bind type codes (enum OscarType of the client).</summary>
internal static class BindType
{
    public const int Integer = 1;
    public const int VarChar = 2;
    public const int Date = 3;
    public const int Time = 4;
    public const int TimeTz = 5;
    public const int Timestamp = 6;
    public const int TimestampTz = 7;
    public const int IntervalYtm = 8;
    public const int IntervalDts = 9;
    public const int Boolean = 10;
}

/// <summary>A wire type: OID, Int16 type size and Int32 type modifier.</summary>
internal readonly record struct WireType(int Oid, short Size, int TypeMod)
{
    public static WireType Of(int oid, int typeMod = -1) => new(oid, OscarTypes.SizeOf(oid), typeMod);
}

/// <summary>One column of a RowDescription.</summary>
internal sealed class ColumnInfo
{
    /// <summary>Base column name as stored (upper case), or the label for expressions.</summary>
    public string Name { get; init; } = "";
    /// <summary>The column label shown to the program.</summary>
    public string Label { get; init; } = "";
    public string Catalog { get; init; } = "";
    public string Schema { get; init; } = "";
    public string Table { get; init; } = "";
    public WireType Type { get; init; }

    public int Oid => Type.Oid;

    /// <summary>numeric(p,s): s; -1 when the column has no declared scale.</summary>
    public int Scale => Type.Oid == OscarServer.Oid.Numeric && Type.TypeMod >= 4 ? (Type.TypeMod - 4) & 0xFFFF : -1;

    /// <summary>char(n)/varchar(n): n; -1 when none.</summary>
    public int Length => (Type.Oid == OscarServer.Oid.BpChar || Type.Oid == OscarServer.Oid.VarChar) && Type.TypeMod >= 4 ? Type.TypeMod - 4 : -1;
}

internal static class OscarTypes
{
    /// <summary>"NAME [NAME ...] [(p[,s])] [rest]": the name runs up to a '(' (or the end).</summary>
    private static readonly Regex DeclRegex = new(@"^\s*(?<name>[^(]*?)\s*(?:\(\s*(?<p>\d+)\s*(?:,\s*(?<s>\d+)\s*)?\)\s*(?<rest>.*?))?\s*$", RegexOptions.Singleline);

    public static short SizeOf(int oid) => oid switch
    {
        Oid.Bool => 1,
        Oid.Int2 => 2,
        Oid.Int4 => 4,
        Oid.Int8 => 8,
        Oid.TinyInt => 1,
        Oid.Float4 => 4,
        Oid.Float8 => 8,
        Oid.Date => 4,
        Oid.Time => 8,
        Oid.Timestamp => 8,
        Oid.TimestampTz => 8,
        Oid.TimeTz => 12,
        Oid.Interval => 16,
        _ => -1,
    };

    /// <summary>
    /// Maps a SQLite declared type ("VARCHAR(20)", "NUMERIC(10,2)", "TIMESTAMP WITH TIME ZONE")
    /// to a wire type. Returns null for an empty or unknown declaration.
    /// </summary>
    public static WireType? FromDeclaredType(string? decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        var m = DeclRegex.Match(decl);
        if (!m.Success) return null;
        string name = Regex.Replace(m.Groups["name"].Value.Trim().ToUpperInvariant(), @"\s+", " ");
        string rest = Regex.Replace(m.Groups["rest"].Value.Trim().ToUpperInvariant(), @"\s+", " ");
        int p = m.Groups["p"].Success ? int.Parse(m.Groups["p"].Value) : -1;
        int s = m.Groups["s"].Success ? int.Parse(m.Groups["s"].Value) : -1;
        string full = rest.Length > 0 ? name + " " + rest : name;

        switch (full)
        {
            case "TIMESTAMP WITH TIME ZONE":
                return WireType.Of(Oid.TimestampTz);
            case "TIMESTAMP WITHOUT TIME ZONE":
                return WireType.Of(Oid.Timestamp);
            case "TIME WITH TIME ZONE":
                return WireType.Of(Oid.TimeTz);
            case "TIME WITHOUT TIME ZONE":
                return WireType.Of(Oid.Time);
            case "INTERVAL YEAR TO MONTH":
                return WireType.Of(Oid.IntervalYtm);
            case "INTERVAL DAY TO SECOND":
                return WireType.Of(Oid.IntervalDts);
        }

        switch (name)
        {
            case "INT": case "INTEGER": case "INT4":
                return WireType.Of(Oid.Int4);
            case "BIGINT": case "INT8":
                return WireType.Of(Oid.Int8);
            case "SMALLINT": case "INT2":
                return WireType.Of(Oid.Int2);
            case "TINYINT":
                return WireType.Of(Oid.TinyInt);
            case "REAL": case "FLOAT4":
                return WireType.Of(Oid.Float4);
            case "DOUBLE": case "DOUBLE PRECISION": case "FLOAT": case "FLOAT8":
                return WireType.Of(Oid.Float8);
            case "NUMERIC": case "DECIMAL": case "NUMBER":
                return WireType.Of(Oid.Numeric, p >= 0 ? ((p << 16) | Math.Max(s, 0)) + 4 : -1);
            case "VARCHAR": case "VARCHAR2": case "NVARCHAR": case "NVARCHAR2": case "CHARACTER VARYING": case "CHAR VARYING":
                return WireType.Of(Oid.VarChar, p >= 0 ? p + 4 : -1);
            case "CHAR": case "CHARACTER": case "NCHAR": case "BPCHAR":
                return WireType.Of(Oid.BpChar, (p >= 0 ? p : 1) + 4);
            case "TEXT":
                return WireType.Of(Oid.Text);
            case "CLOB": return WireType.Of(Oid.Clob);
            case "BLOB": return WireType.Of(Oid.Blob);
            case "BFILE": return WireType.Of(Oid.BFile);
            case "BOOLEAN": case "BOOL":
                return WireType.Of(Oid.Bool);
            case "DATE":
                return WireType.Of(Oid.Date);
            case "TIME":
                return WireType.Of(Oid.Time);
            case "TIMESTAMP": case "DATETIME":
                return WireType.Of(Oid.Timestamp);
            case "TIMESTAMPTZ":
                return WireType.Of(Oid.TimestampTz);
            case "TIMETZ":
                return WireType.Of(Oid.TimeTz);
            case "INTERVAL":
                return WireType.Of(Oid.Interval);
            case "BYTEA":
                return WireType.Of(Oid.Bytea);
            case "BINARY":
                return WireType.Of(Oid.Binary, p >= 0 ? p + 4 : -1);
            case "VARBINARY":
                return WireType.Of(Oid.VarBinary, p >= 0 ? p + 4 : -1);
            case "BIT":
                return WireType.Of(Oid.Bit, p >= 0 ? p : 1);
            case "VARBIT": case "BIT VARYING":
                return WireType.Of(Oid.VarBit, p >= 0 ? p : -1);
        }

        // SQLite's own affinity rules for anything else.
        if (name.Contains("INT")) return WireType.Of(Oid.Int8);
        if (name.Contains("CHAR") || name.Contains("CLOB") || name.Contains("TEXT")) return WireType.Of(Oid.Text);
        if (name.Contains("BLOB")) return WireType.Of(Oid.Bytea);
        if (name.Contains("REAL") || name.Contains("FLOA") || name.Contains("DOUB")) return WireType.Of(Oid.Float8);
        // SQLite's own affinity rules give NUMERIC affinity to any declared type these checks
        // miss, but this stub returns null for it. SQLite also gives BLOB affinity to an empty
        // declared type, which this method instead turns away with null at its first line.
        return null;
    }

    /// <summary>Type of an expression column, from the SQLite storage class of a value.</summary>
    public static WireType FromValue(object? value) => value switch
    {
        long or int or short or byte or bool => WireType.Of(Oid.Int8),
        double or float or decimal => WireType.Of(Oid.Float8),
        byte[] => WireType.Of(Oid.Bytea),
        _ => WireType.Of(Oid.Text),
    };

    /// <summary>Type a bind value announces when no column tells more.</summary>
    public static WireType FromBind(int bindType, object? decoded) => bindType switch
    {
        BindType.Integer => decoded is double ? WireType.Of(Oid.Float8) : WireType.Of(Oid.Int4),
        BindType.VarChar => WireType.Of(Oid.VarChar),
        BindType.Date => WireType.Of(Oid.Date),
        BindType.Time => WireType.Of(Oid.Time),
        BindType.TimeTz => WireType.Of(Oid.TimeTz),
        BindType.Timestamp => WireType.Of(Oid.Timestamp),
        BindType.TimestampTz => WireType.Of(Oid.TimestampTz),
        BindType.IntervalYtm => WireType.Of(Oid.IntervalYtm),
        BindType.IntervalDts => WireType.Of(Oid.IntervalDts),
        BindType.Boolean => WireType.Of(Oid.Bool),
        _ => WireType.Of(Oid.Text),
    };

    /// <summary>Catalog type name for an OID (TYPE_NAME of V_SYS_COLUMNS).</summary>
    public static string NameOf(int oid) => oid switch
    {
        Oid.Bool => "BOOLEAN",
        Oid.Bytea => "BYTEA",
        Oid.Int8 => "BIGINT",
        Oid.Int2 => "SMALLINT",
        Oid.Int4 => "INTEGER",
        Oid.Text => "TEXT",
        Oid.Float4 => "REAL",
        Oid.Float8 => "DOUBLE PRECISION",
        Oid.BpChar => "CHAR",
        Oid.VarChar => "VARCHAR",
        Oid.Date => "DATE",
        Oid.Time => "TIME",
        Oid.Timestamp => "TIMESTAMP",
        Oid.TimestampTz => "TIMESTAMP WITH TIME ZONE",
        Oid.Interval => "INTERVAL",
        Oid.TimeTz => "TIME WITH TIME ZONE",
        Oid.Bit => "BIT",
        Oid.VarBit => "VARBIT",
        Oid.Numeric => "NUMERIC",
        Oid.TinyInt => "TINYINT",
        Oid.Binary => "BINARY",
        Oid.VarBinary => "VARBINARY",
        Oid.Clob => "CLOB", Oid.Blob => "BLOB", Oid.BFile => "BFILE",
        Oid.IntervalYtm => "INTERVAL YEAR TO MONTH",
        Oid.IntervalDts => "INTERVAL DAY TO SECOND",
        _ => "TEXT",
    };

    /// <summary>COLUMN_SIZE of V_SYS_COLUMNS: the declared length or precision, else the type's.</summary>
    public static int? ColumnSize(string? decl)
    {
        var t = FromDeclaredType(decl);
        if (t == null) return null;
        var w = t.Value;
        switch (w.Oid)
        {
            case Oid.VarChar: case Oid.BpChar: case Oid.Binary: case Oid.VarBinary:
                return w.TypeMod >= 4 ? w.TypeMod - 4 : null;
            case Oid.Numeric:
                return w.TypeMod >= 4 ? ((w.TypeMod - 4) >> 16) & 0xFFFF : null;
            case Oid.Bit: case Oid.VarBit:
                return w.TypeMod >= 0 ? w.TypeMod : null;
            case Oid.Int2: return 5;
            case Oid.Int4: return 10;
            case Oid.Int8: return 19;
            case Oid.TinyInt: return 3;
            case Oid.Float4: return 7;
            case Oid.Float8: return 15;
            case Oid.Bool: return 1;
            case Oid.Date: return 10;
            default: return null;
        }
    }

    /// <summary>DECIMAL_DIGITS of V_SYS_COLUMNS: the declared scale of numeric columns.</summary>
    public static int? DecimalDigits(string? decl)
    {
        var t = FromDeclaredType(decl);
        if (t == null) return null;
        var w = t.Value;
        switch (w.Oid)
        {
            case Oid.Numeric:
                return w.TypeMod >= 4 ? (w.TypeMod - 4) & 0xFFFF : null;
            case Oid.Int2: case Oid.Int4: case Oid.Int8: case Oid.TinyInt:
                return 0;
            default:
                return null;
        }
    }
}
