// A stand-in for the Oscar database server, written for this project's tests and example.
// Reads the client -> server requests of PROTOCOL.md from the socket: big-endian integers,
// 0-terminated strings, length-prefixed byte runs and the bind lists.

using System.Text;

namespace OscarServer;

/// <summary>The bind lists of a request: the type codes and the values, kept apart as the client sends them.</summary>
internal sealed record Binds(int[] Types, byte[]?[] Values)
{
    public static readonly Binds None = new(Array.Empty<int>(), Array.Empty<byte[]?>());

    /// <summary>Type code of value k (the types list may hold one entry per value or one per parameter).</summary>
    public int TypeOf(int k)
    {
        if (Types.Length == 0) return BindType.VarChar;
        return k < Types.Length ? Types[k] : Types[k % Types.Length];
    }
}

internal sealed class WireReader
{
    private readonly Stream _stream;

    public WireReader(Stream stream)
    {
        _stream = stream;
    }

    /// <summary>Next byte, or -1 at the end of the stream.</summary>
    public int TryByte() => _stream.ReadByte();

    public int Byte()
    {
        int b = _stream.ReadByte();
        if (b < 0) throw new EndOfStreamException();
        return b;
    }

    public byte[] Bytes(int count)
    {
        if (count < 0) throw new InvalidDataException("negative length " + count);
        var buf = new byte[count];
        _stream.ReadExactly(buf, 0, count);
        return buf;
    }

    public short Int16()
    {
        var b = Bytes(2);
        return (short)((b[0] << 8) | b[1]);
    }

    public ushort UInt16() => unchecked((ushort)Int16());

    public int Int32()
    {
        var b = Bytes(4);
        return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
    }

    public long Int64()
    {
        long hi = (uint)Int32();
        long lo = (uint)Int32();
        return (hi << 32) | lo;
    }

    /// <summary>Bytes up to a 0 byte (not included), decoded.</summary>
    public string CString(Encoding enc)
    {
        var ms = new MemoryStream();
        int b;
        while ((b = Byte()) != 0) ms.WriteByte((byte)b);
        return enc.GetString(ms.ToArray());
    }

    /// <summary>Plan name: Int16 length + bytes.</summary>
    public string ShortString(Encoding enc) => enc.GetString(Bytes(UInt16()));

    /// <summary>SQL text: Int32 length + bytes.</summary>
    public string LongString(Encoding enc) => enc.GetString(Bytes(Int32()));

    /// <summary>Int16 count + Int32 type codes, then Int16 count + (Int32 length or -1, bytes) values.</summary>
    public Binds Binds()
    {
        int typeCount = UInt16();
        var types = new int[typeCount];
        for (int i = 0; i < typeCount; i++) types[i] = Int32();
        int valueCount = UInt16();
        var values = new byte[]?[valueCount];
        for (int i = 0; i < valueCount; i++)
        {
            int len = Int32();
            values[i] = len < 0 ? null : Bytes(len);
        }
        return new Binds(types, values);
    }
}
