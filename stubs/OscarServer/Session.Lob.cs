// A stand-in for the Oscar database server, written for this project's tests and example.
// Large objects (PROTOCOL.md, "Large objects"): CLOB, BLOB and BFILE row values go out as locator
// texts naming a per-session handle, and the 'F' FunctionCall request runs the LOB functions by
// the OIDs of the version the server reports (GETLENGTH, READ, CREATETEMP, FREETEMP, and for
// BFILE OPEN, CLOSE and GETPRECISELENGTH). CLOB and BLOB values live in SQLite as TEXT and BLOB;
// a BFILE column holds a file name, read from the folder OscarStandInServerOptions.BFileDirectory.

using System.Globalization;
using System.Text.RegularExpressions;

namespace OscarServer;

internal sealed partial class Session
{
    private enum LobKind { Blob = 1, Clob = 2, BFile = 3 }

    private enum LobOp { Open, Close, CreateTemp, FreeTemp, GetLength, Read }

    /// <summary>The value behind one locator: a snapshot of a row value, or a temporary LOB.</summary>
    private sealed class Lob
    {
        public LobKind Kind { get; init; }
        public string Text { get; init; } = "";
        public byte[] Bytes { get; init; } = Array.Empty<byte>();
        public string FileName { get; init; } = "";
        public bool Temporary { get; init; }
        public bool IsOpen { get; set; }
    }

    /// <summary>Units the client is told to read per READ call (C= of the locator).</summary>
    private const int LobChunkSize = 8192;

    /// <summary>OscarLOBMap's 5.7 table: OID -> (kind, operation); kind null where one OID serves several.</summary>
    private static readonly Dictionary<int, (LobKind? Kind, LobOp Op)> LobFunctions57 = new()
    {
        [2989] = (LobKind.Clob, LobOp.Open), [2988] = (LobKind.Blob, LobOp.Open), [2994] = (LobKind.BFile, LobOp.Open),
        [2993] = (LobKind.Clob, LobOp.Close), [2992] = (LobKind.Blob, LobOp.Close), [2996] = (LobKind.BFile, LobOp.Close),
        [2983] = (LobKind.Clob, LobOp.CreateTemp), [2982] = (LobKind.Blob, LobOp.CreateTemp),
        [2987] = (LobKind.Clob, LobOp.FreeTemp), [2986] = (LobKind.Blob, LobOp.FreeTemp),
        [2971] = (LobKind.Clob, LobOp.GetLength), [2970] = (LobKind.Blob, LobOp.GetLength), [2972] = (LobKind.BFile, LobOp.GetLength),
        [2977] = (LobKind.Clob, LobOp.Read), [2976] = (LobKind.Blob, LobOp.Read), [2978] = (LobKind.BFile, LobOp.Read),
    };

    /// <summary>OscarLOBMap's 5.6 table (no BFILE functions).</summary>
    private static readonly Dictionary<int, (LobKind? Kind, LobOp Op)> LobFunctions56 = new()
    {
        [3015] = (LobKind.Clob, LobOp.Open), [3011] = (LobKind.Blob, LobOp.Open),
        [3016] = (null, LobOp.Close),
        [5708] = (LobKind.Clob, LobOp.CreateTemp), [5709] = (LobKind.Blob, LobOp.CreateTemp),
        [5710] = (LobKind.Clob, LobOp.FreeTemp), [5711] = (LobKind.Blob, LobOp.FreeTemp),
        [3034] = (LobKind.Clob, LobOp.GetLength), [3022] = (LobKind.Blob, LobOp.GetLength),
        [3023] = (LobKind.Clob, LobOp.GetLength), [3035] = (LobKind.Blob, LobOp.GetLength),
        [3036] = (LobKind.Clob, LobOp.Read), [3024] = (LobKind.Blob, LobOp.Read),
    };

    private readonly Dictionary<long, Lob> _lobs = new();
    private long _lastLobId;

    /// <summary>Temporary LOBs this session holds (created and not yet freed).</summary>
    internal int TemporaryLobCount
    {
        get
        {
            lock (_lobs) return _lobs.Values.Count(l => l.Temporary);
        }
    }

    #region Row values

    /// <summary>
    /// The locator text a CLOB, BLOB or BFILE row value goes out as; the whole value is inlined
    /// (D=) when it is no longer than the session's LOB_PREFETCH_SIZE, else its first units (d=).
    /// </summary>
    internal string LobLocatorText(ColumnInfo column, object value)
    {
        Lob lob = column.Oid switch
        {
            Oid.Clob => new Lob { Kind = LobKind.Clob, Text = value is byte[] b ? Encoding.GetString(b) : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "" },
            Oid.Blob => new Lob { Kind = LobKind.Blob, Bytes = value is byte[] b ? b : Encoding.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "") },
            _ => new Lob { Kind = LobKind.BFile, FileName = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "" },
        };
        return Register(lob);
    }

    private string Register(Lob lob)
    {
        long id;
        lock (_lobs)
        {
            id = ++_lastLobId;
            _lobs[id] = lob;
        }
        int prefetch = Engine.Settings.TryGetValue("LOB_PREFETCH_SIZE", out var p) && int.TryParse(p.Trim(), out var n) && n > 0 ? n : 0;
        long length = lob.Kind == LobKind.BFile ? (File.Exists(BFilePath(lob)) ? new FileInfo(BFilePath(lob)).Length : 0) : LobLength(lob);
        bool whole = lob.Kind != LobKind.BFile && length <= prefetch;
        byte[] data = lob.Kind switch
        {
            LobKind.Clob => Encoding.GetBytes(whole ? lob.Text : lob.Text.Substring(0, Math.Min(prefetch, lob.Text.Length))),
            LobKind.Blob => whole ? lob.Bytes : lob.Bytes.AsSpan(0, Math.Min(prefetch, lob.Bytes.Length)).ToArray(),
            _ => Array.Empty<byte>(),
        };
        return $"{id:X16},T={(int)lob.Kind},S={length},C={LobChunkSize},t={(lob.Temporary ? 1 : 0)},{(whole ? "D" : "d")}={Convert.ToHexString(data)}";
    }

    private static long LobLength(Lob lob) => lob.Kind == LobKind.Clob ? lob.Text.Length : lob.Bytes.Length;

    private string BFilePath(Lob lob)
    {
        string folder = Server.Options.BFileDirectory ?? Directory.GetCurrentDirectory();
        return Path.Combine(folder, Path.GetFileName(lob.FileName));
    }

    #endregion

    #region FunctionCall

    /// <summary>'F' FunctionCall: Int32 length, Int32 function OID, Int16 argument count, arguments
    /// (Int32 length + bytes). Reply: 'V' Int32 result length (-1 none) + bytes, ReadyForQuery.</summary>
    [Request('F')]
    private void FunctionCall()
    {
        _in.Int32();
        int oid = _in.Int32();
        int count = _in.UInt16();
        var args = new byte[]?[count];
        for (int i = 0; i < count; i++)
        {
            int n = _in.Int32();
            args[i] = n < 0 ? null : _in.Bytes(n);
        }
        Reply(framed: false, w =>
        {
            byte[]? result = CallLobFunction(oid, args);
            w.Byte('V');
            w.Value(result);
        });
    }

    private bool IsVersion57OrLater()
    {
        var m = Regex.Match(Server.Options.VersionText, @"(\d+)\.(\d+)(?:\.(\d+))?");
        return m.Success && Version.Parse(m.Value.Split('.').Length == 2 ? m.Value + ".0" : m.Value) >= new Version(5, 7, 0);
    }

    private byte[]? CallLobFunction(int oid, byte[]?[] args)
    {
        var table = IsVersion57OrLater() ? LobFunctions57 : LobFunctions56;
        if (!table.TryGetValue(oid, out var function))
            throw new OscarSqlException("42883", $"function with OID {oid} does not exist");

        if (function.Op == LobOp.CreateTemp)
        {
            var kind = function.Kind!.Value;
            return Encoding.GetBytes(Register(new Lob { Kind = kind, Temporary = true }));
        }

        long id = LocatorId(Arg(args, 0));
        Lob? lob;
        lock (_lobs) _lobs.TryGetValue(id, out lob);
        if (lob == null || (function.Kind != null && function.Kind != lob.Kind))
            throw new OscarSqlException("22023", "invalid large object locator");

        switch (function.Op)
        {
            case LobOp.FreeTemp:
                if (!lob.Temporary) throw new OscarSqlException("22023", "the large object is not temporary");
                lock (_lobs) _lobs.Remove(id);
                return null;
            case LobOp.Open:
                if (lob.Kind == LobKind.BFile && !File.Exists(BFilePath(lob)))
                    throw new OscarSqlException("58P01", $"could not open file \"{lob.FileName}\"");
                lob.IsOpen = true;
                return null;
            case LobOp.Close:
                lob.IsOpen = false;
                return null;
            case LobOp.GetLength:
                return Int64Bytes(lob.Kind == LobKind.BFile ? ReadBFile(lob).Length : LobLength(lob));
            default:
                long offset = ToInt64(Arg(args, 1)) - 1;
                int amount = (int)ToInt64(Arg(args, 2));
                if (offset < 0 || amount < 0) throw new OscarSqlException("22023", "invalid large object offset or amount");
                if (lob.Kind == LobKind.BFile && !lob.IsOpen) throw new OscarSqlException("55000", "the BFILE is not open");
                if (lob.Kind == LobKind.Clob)
                    return Encoding.GetBytes(Slice(lob.Text.Length, offset, amount, (o, n) => lob.Text.Substring(o, n)) ?? "");
                byte[] bytes = lob.Kind == LobKind.BFile ? ReadBFile(lob) : lob.Bytes;
                return Slice(bytes.Length, offset, amount, (o, n) => bytes.AsSpan(o, n).ToArray()) ?? Array.Empty<byte>();
        }
    }

    private static T? Slice<T>(long total, long offset, int amount, Func<int, int, T> take) where T : class
    {
        if (offset >= total) return null;
        return take((int)offset, (int)Math.Min(amount, total - offset));
    }

    private byte[] ReadBFile(Lob lob)
    {
        string path = BFilePath(lob);
        if (!File.Exists(path)) throw new OscarSqlException("58P01", $"could not open file \"{lob.FileName}\"");
        return File.ReadAllBytes(path);
    }

    private static byte[] Arg(byte[]?[] args, int i) =>
        i < args.Length && args[i] != null ? args[i]! : throw new OscarSqlException("22023", $"missing argument {i + 1}");

    /// <summary>A locator argument: the bytes its hex digits spell (8 for the stand-in's handles).</summary>
    private static long LocatorId(byte[] b) => ToInt64(b);

    /// <summary>A big-endian integer argument of 4 or 8 bytes.</summary>
    private static long ToInt64(byte[] b)
    {
        if (b.Length != 4 && b.Length != 8) throw new OscarSqlException("22023", "invalid large object locator");
        long v = 0;
        foreach (byte x in b) v = (v << 8) | x;
        return b.Length == 4 ? (int)v : v;
    }

    private static byte[] Int64Bytes(long v)
    {
        var b = new byte[8];
        for (int i = 7; i >= 0; i--, v >>= 8) b[i] = (byte)v;
        return b;
    }

    #endregion
}
