// A stand-in for the Oscar database server, written for this project's tests and example.
// The rows of one statement: read lazily from an open SqliteDataReader, or from a list. An open
// fetch result (query id) or a V1 cursor keeps one of these between requests.

using Microsoft.Data.Sqlite;

namespace OscarServer;

internal sealed class ResultCursor : IDisposable
{
    /// <summary>Rows already taken from the SQLite reader or list, in front of the ones still to read.</summary>
    private readonly Queue<object?[]> _buffer = new();
    private SqliteDataReader? _reader;
    private SqliteCommand? _command;
    private IEnumerator<object?[]>? _list;
    private Action<ResultCursor>? _onDispose;

    private ResultCursor(ColumnInfo[] columns)
    {
        Columns = columns;
    }

    public ColumnInfo[] Columns { get; }

    /// <summary>Rows handed out so far.</summary>
    public long RowsRead { get; private set; }

    public bool IsDisposed { get; private set; }

    /// <summary>Rows of an open SQLite reader; rows already read ahead (for typing) go in front.</summary>
    public static ResultCursor FromReader(ColumnInfo[] columns, SqliteCommand command, SqliteDataReader reader, IEnumerable<object?[]> readAhead, Action<ResultCursor>? onDispose)
    {
        var c = new ResultCursor(columns) { _reader = reader, _command = command, _onDispose = onDispose };
        foreach (var r in readAhead) c._buffer.Enqueue(r);
        return c;
    }

    /// <summary>Rows the server computed itself.</summary>
    public static ResultCursor FromRows(ColumnInfo[] columns, IEnumerable<object?[]> rows)
    {
        return new ResultCursor(columns) { _list = rows.GetEnumerator() };
    }

    private bool Fill()
    {
        if (_reader != null)
        {
            if (_reader.Read())
            {
                _buffer.Enqueue(ReadRow(_reader));
                return true;
            }
            CloseReader();
            return false;
        }
        if (_list != null)
        {
            if (_list.MoveNext())
            {
                _buffer.Enqueue(_list.Current);
                return true;
            }
            _list.Dispose();
            _list = null;
        }
        return false;
    }

    public static object?[] ReadRow(SqliteDataReader reader)
    {
        var row = new object?[reader.FieldCount];
        for (int i = 0; i < row.Length; i++)
        {
            var v = reader.GetValue(i);
            row[i] = v is DBNull ? null : v;
        }
        return row;
    }

    /// <summary>Next row, or false when the rows are used up.</summary>
    public bool TryNext(out object?[] row)
    {
        if (_buffer.Count == 0 && !Fill())
        {
            row = Array.Empty<object?>();
            return false;
        }
        row = _buffer.Dequeue();
        RowsRead++;
        return true;
    }

    /// <summary>True when no row is left (reads one row ahead to know).</summary>
    public bool IsExhausted => _buffer.Count == 0 && !Fill();

    /// <summary>Reads every remaining row into memory and closes the SQLite reader, so the
    /// connection is free for other statements (and transactions can end).</summary>
    public void Materialize()
    {
        if (_reader == null) return;
        while (Fill()) { }
    }

    private void CloseReader()
    {
        _reader?.Dispose();
        _reader = null;
        _command?.Dispose();
        _command = null;
    }

    public void Dispose()
    {
        if (IsDisposed) return;
        IsDisposed = true;
        CloseReader();
        _list?.Dispose();
        _list = null;
        _buffer.Clear();
        _onDispose?.Invoke(this);
    }
}
