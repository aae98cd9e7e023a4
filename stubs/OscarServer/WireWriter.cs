// A stand-in for the Oscar database server, written for this project's tests and example.
// Builds the server -> client messages of PROTOCOL.md into a buffer: big-endian integers,
// 0-terminated strings in the backend encoding, and the framing of fetch replies.

using System.Text;

namespace OscarServer;

/// <summary>Message tags the server sends (PROTOCOL.md, "Server -> client messages").</summary>
internal static class Tag
{
    public const byte AuthV1 = (byte)'R';
    public const byte AuthV2 = 161;
    public const byte AuthV3 = 177;
    public const byte BackendKeyData = (byte)'K';
    public const byte ParameterStatus = (byte)'S';
    public const byte ReadyForQuery = (byte)'Z';
    public const byte ErrorResponse = (byte)'E';
    public const byte NoticeResponse = (byte)'N';
    public const byte CompletedResponse = (byte)'C';
    public const byte RowDescription = (byte)'T';
    public const byte DataRow = (byte)'D';
    public const byte BinaryRow = (byte)'B';
    public const byte EmptyQueryResponse = (byte)'I';
    public const byte NotificationResponse = (byte)'A';
    public const byte CursorResponse = (byte)'P';
    public const byte ParamInfo = (byte)'p';
    public const byte QueryUniqueTag = 164;
    public const byte Frame = 163;
    public const byte ImportData = (byte)'g';
    public const byte ImportHandlerData = (byte)'r';
    public const byte ImportDone = (byte)'c';
}

/// <summary>A completion: the status digits of CompletedResponse and its numbers.</summary>
internal readonly record struct Completion(string Status, long Count, long LastRowId = 0)
{
    public static Completion Select(long n) => new("30", n);
    public static Completion Insert(long n, long rowid) => new("21", n, rowid);
    public static Completion Delete(long n) => new("20", n);
    public static Completion Update(long n) => new("25", n);
    public static Completion Other(long n = 0) => new("33", n);
}

/// <summary>One parameter of a ParamInfoPacket.</summary>
internal sealed record ParamDescriptor(string Name, WireType Type, bool Nullable = true, int Mode = 1, int TableOid = 0, short ColumnIndex = 0);

internal sealed class WireWriter
{
    private readonly MemoryStream _buf = new();

    public WireWriter(Encoding encoding, int protocol, bool newSendString = true)
    {
        Encoding = encoding;
        Protocol = protocol;
        NewSendString = newSendString;
    }

    /// <summary>Backend encoding of strings.</summary>
    public Encoding Encoding { get; }

    /// <summary>Protocol version of the session (1..4).</summary>
    public int Protocol { get; }

    /// <summary>The client's NewSendString setting (its default is true): how completions are sent.</summary>
    public bool NewSendString { get; }

    /// <summary>The locator text a CLOB, BLOB or BFILE value goes out as (Session.Lob.cs).</summary>
    public Func<ColumnInfo, object, string>? LobLocator { get; init; }

    public long Length => _buf.Length;

    public byte[] ToArray() => _buf.ToArray();

    #region Primitives

    public void Byte(int b) => _buf.WriteByte((byte)b);

    public void Bytes(byte[] b) => _buf.Write(b, 0, b.Length);

    public void Int16(int v)
    {
        _buf.WriteByte((byte)(v >> 8));
        _buf.WriteByte((byte)v);
    }

    public void Int32(int v)
    {
        _buf.WriteByte((byte)(v >> 24));
        _buf.WriteByte((byte)(v >> 16));
        _buf.WriteByte((byte)(v >> 8));
        _buf.WriteByte((byte)v);
    }

    public void Int64(long v)
    {
        Int32((int)(v >> 32));
        Int32((int)v);
    }

    /// <summary>Backend-encoded bytes followed by one 0 byte.</summary>
    public void CString(string s)
    {
        Bytes(Encoding.GetBytes(s));
        _buf.WriteByte(0);
    }

    /// <summary>Int32 length (-1 for null) then the bytes.</summary>
    public void Value(byte[]? v)
    {
        if (v == null) { Int32(-1); return; }
        Int32(v.Length);
        Bytes(v);
    }

    #endregion

    #region Messages

    /// <summary>Authentication request: the tag of the protocol version, then Int32 code (3 = clear-text password, 0 = OK).</summary>
    public void Authentication(int code)
    {
        Byte(Protocol switch { 1 => Tag.AuthV1, 2 => Tag.AuthV2, _ => Tag.AuthV3 });
        Int32(code);
    }

    public void BackendKeyData(int pid, int key)
    {
        Byte(Tag.BackendKeyData);
        Int32(pid);
        Int32(key);
    }

    public void ParameterStatus(string name, string value)
    {
        Byte(Tag.ParameterStatus);
        Int32(4 + Encoding.GetByteCount(name) + 1 + Encoding.GetByteCount(value) + 1);
        CString(name);
        CString(value);
    }

    /// <summary>'Z'; from protocol 3 on with the transaction status byte and the Int64 LSN.</summary>
    public void ReadyForQuery(byte transactionStatus, long lsn)
    {
        Byte(Tag.ReadyForQuery);
        if (Protocol >= 3)
        {
            Byte(transactionStatus);
            Int64(lsn);
        }
    }

    public void Error(string code, string message, string severity = "ERROR")
    {
        Byte(Tag.ErrorResponse);
        CString(severity);
        CString(code);
        CString(message);
    }

    public void Notice(string code, string message, string severity = "NOTICE")
    {
        Byte(Tag.NoticeResponse);
        CString(severity);
        CString(code);
        CString(message);
    }

    public void EmptyQueryResponse()
    {
        Byte(Tag.EmptyQueryResponse);
        CString("");
    }

    public void Notification(int pid, string condition)
    {
        Byte(Tag.NotificationResponse);
        Int32(pid);
        CString(condition);
    }

    /// <summary>'P': protocol 1 a 0-terminated name, later protocols Int16 length + bytes.</summary>
    public void CursorResponse(string name)
    {
        Byte(Tag.CursorResponse);
        if (Protocol >= 2)
        {
            var b = Encoding.GetBytes(name);
            Int16(b.Length);
            Bytes(b);
        }
        else
        {
            CString(name);
        }
    }

    public void QueryUniqueTag(ushort id)
    {
        Byte(Tag.QueryUniqueTag);
        Byte(id >> 8);
        Byte(id);
    }

    public void RowDescription(IReadOnlyList<ColumnInfo> columns)
    {
        Byte(Tag.RowDescription);
        Int16(columns.Count);
        foreach (var c in columns)
        {
            CString(c.Name);
            CString(c.Label);
            CString(c.Catalog);
            CString(c.Schema);
            CString(c.Table);
            Int32(c.Type.Oid);
            Int16(c.Type.Size);
            Int32(c.Type.TypeMod);
        }
    }

    /// <summary>One row: 'D' with text values for protocol 1, 'B' with binary values for later protocols.</summary>
    public void Row(IReadOnlyList<ColumnInfo> columns, object?[] values)
    {
        var encoded = new byte[]?[columns.Count];
        for (int i = 0; i < columns.Count; i++)
        {
            var v = i < values.Length ? values[i] : null;
            if (LobLocator != null && v != null && columns[i].Oid is Oid.Clob or Oid.Blob or Oid.BFile)
                encoded[i] = Protocol == 1 ? Encoding.GetBytes(LobLocator(columns[i], v)) : ValueCodec.EncodeStringValue(LobLocator(columns[i], v), Encoding);
            else if (Protocol == 1)
            {
                var text = ValueCodec.EncodeText(columns[i], v);
                encoded[i] = text == null ? null : Encoding.GetBytes(text);
            }
            else
            {
                encoded[i] = ValueCodec.EncodeBinary(columns[i], v, Encoding);
            }
        }
        // Encoding comes first so that a value that cannot be encoded leaves no half message.
        Byte(Protocol == 1 ? Tag.DataRow : Tag.BinaryRow);
        foreach (var e in encoded) Value(e);
    }

    public void Completed(Completion c)
    {
        Byte(Tag.CompletedResponse);
        if (Protocol >= 2)
        {
            var body = new MemoryStream();
            body.Write(System.Text.Encoding.ASCII.GetBytes(c.Status));
            body.WriteByte((byte)' ');
            body.Write(ValueCodec.EncodeRowid(c.Count));
            if (c.Status == "21")
            {
                body.WriteByte((byte)' ');
                body.Write(ValueCodec.EncodeRowid(c.LastRowId));
            }
            var b = body.ToArray();
            if (NewSendString)
            {
                Byte(b.Length);
            }
            else
            {
                Int32(b.Length);
            }
            Bytes(b);
        }
        else
        {
            string text = c.Status == "21" ? $"21 {c.Count} {c.LastRowId}" : $"{c.Status} {c.Count}";
            if (NewSendString)
            {
                var b = Encoding.GetBytes(text);
                Int32(b.Length);
                Bytes(b);
            }
            else
            {
                CString(text);
            }
        }
    }

    public void ParamInfo(IReadOnlyList<ParamDescriptor> parameters)
    {
        Byte(Tag.ParamInfo);
        Int16(parameters.Count);
        foreach (var p in parameters)
        {
            CString(p.Name);
            Int32(p.Type.Oid);
            Int32(p.Type.Size);
            Int32(p.Type.TypeMod);
            Byte(p.Nullable ? 'y' : 'n');
            Byte(p.Mode);
            Int32(p.TableOid);
            Int16(p.ColumnIndex);
        }
    }

    #endregion

    #region Framing

    /// <summary>Largest body of one frame.</summary>
    public const int MaxFrameBody = 65535;

    /// <summary>
    /// The reply cut into frames: byte 163, unsigned Int16 body length, body; the reply ends
    /// exactly at a frame end.
    /// </summary>
    public static byte[] Frame(byte[] reply)
    {
        var ms = new MemoryStream(reply.Length + (reply.Length / MaxFrameBody + 1) * 3);
        int off = 0;
        do
        {
            int n = Math.Min(MaxFrameBody, reply.Length - off);
            ms.WriteByte(Tag.Frame);
            ms.WriteByte((byte)(n >> 8));
            ms.WriteByte((byte)n);
            ms.Write(reply, off, n);
            off += n;
        } while (off < reply.Length);
        return ms.ToArray();
    }

    #endregion
}
