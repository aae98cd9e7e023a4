// A stand-in for the Oscar database server, written for this project's tests and example.
// The requests of PROTOCOL.md ("Client -> server requests"): 'Q' (protocol 1), 1 QueryV2,
// 2 SelectFetch, 8 FetchMore, 9 FetchClose, 3/4 PrepareExecuteFetch/ExecuteFetch,
// 5/6 PrepareExecute/Execute, 7/10 PrepareBatch/Batch, 14 QueryLsn, 'S' Sync, 'X' Terminate.
// Replies to 2, 3, 4 and 8 are framed; 9 and 14 have no reply.

namespace OscarServer;

internal sealed partial class Session
{
    /// <summary>Open fetch results by query id (the 2 bytes of QueryUniqueTag).</summary>
    private readonly Dictionary<ushort, ResultCursor> _fetches = new();
    private ushort _lastQueryId;

    /// <summary>The LSN the client last sent with QueryLsn (read-after-write; one database here, so only kept).</summary>
    public long ClientLsn { get; private set; }

    #region Plain queries

    /// <summary>'Q' (protocol 1): Int16 0, text\0.</summary>
    [Request('Q')]
    private void QueryV1()
    {
        _in.Int16();
        var text = _in.CString(Encoding);
        if (TryImport(text)) return;
        Reply(framed: false, w => RunScript(w, text));
    }

    /// <summary>1 QueryV2: Int16 query type, text\0. One reply per statement, one ReadyForQuery.</summary>
    [Request(1)]
    private void QueryV2()
    {
        _in.Int16();
        var text = _in.CString(Encoding);
        if (TryImport(text)) return;
        Reply(framed: false, w => RunScript(w, text));
    }

    private void RunScript(WireWriter w, string text)
    {
        foreach (var result in Engine.ExecuteScript(text))
        {
            using (result) WriteResult(w, result);
        }
    }

    /// <summary>All of one statement's reply: notices, then RowDescription + rows + "30 n", or the completion.</summary>
    private static void WriteResult(WireWriter w, StatementResult r)
    {
        foreach (var n in r.Notices) w.Notice(n.Code, n.Message, n.Severity);
        if (r.CursorName != null) w.CursorResponse(r.CursorName);
        if (r.IsEmptyQuery)
        {
            w.EmptyQueryResponse();
            return;
        }
        if (r.Rows != null)
        {
            w.RowDescription(r.Rows.Columns);
            while (r.Rows.TryNext(out var row)) w.Row(r.Rows.Columns, row);
            w.Completed(Completion.Select(r.Rows.RowsRead));
            return;
        }
        w.Completed(r.Completion);
    }

    #endregion

    #region Fetching

    /// <summary>2 SelectFetch: Int16 fetch size, text\0. Framed: RowDescription, QueryUniqueTag, up to
    /// fetch-size rows, ["30 n" when exhausted], ReadyForQuery.</summary>
    [Request(2)]
    private void SelectFetch()
    {
        int fetchSize = _in.UInt16();
        var text = _in.CString(Encoding);
        Reply(framed: true, w =>
        {
            var statements = SqlText.Split(text);
            if (statements.Count == 0)
            {
                w.EmptyQueryResponse();
                return;
            }
            // Statements in front of the last one run as a script; the last one is fetched.
            for (int i = 0; i < statements.Count - 1; i++)
            {
                using var r = Engine.Execute(statements[i], null);
                WriteResult(w, r);
            }
            StartFetch(w, Engine.Execute(statements[^1], null), fetchSize);
        });
    }

    /// <summary>8 FetchMore: 2 bytes query id, Int16 fetch size. Framed: rows, ["30 n"], ReadyForQuery.</summary>
    [Request(8)]
    private void FetchMore()
    {
        ushort id = _in.UInt16();
        int fetchSize = _in.UInt16();
        Reply(framed: true, w =>
        {
            if (_fetches.TryGetValue(id, out var rows))
            {
                WriteBatch(w, id, rows, fetchSize);
            }
            else
            {
                w.Completed(Completion.Select(0));
            }
        });
    }

    /// <summary>9 FetchClose: 2 bytes query id. No reply; the open result is dropped.</summary>
    [Request(9)]
    private void FetchClose()
    {
        ushort id = _in.UInt16();
        if (_fetches.Remove(id, out var rows)) rows.Dispose();
    }

    /// <summary>Writes the start of a fetch: RowDescription, QueryUniqueTag and the first batch (a
    /// statement without rows answers with its completion).</summary>
    private void StartFetch(WireWriter w, StatementResult r, int fetchSize)
    {
        if (r.Rows == null)
        {
            using (r) WriteResult(w, r);
            return;
        }
        foreach (var n in r.Notices) w.Notice(n.Code, n.Message, n.Severity);
        if (r.CursorName != null) w.CursorResponse(r.CursorName);
        ushort id = NextQueryId();
        w.RowDescription(r.Rows.Columns);
        w.QueryUniqueTag(id);
        _fetches[id] = r.Rows;
        WriteBatch(w, id, r.Rows, fetchSize);
    }

    /// <summary>Up to fetch-size rows; when none is left, "30 n" and the result is dropped.</summary>
    private void WriteBatch(WireWriter w, ushort id, ResultCursor rows, int fetchSize)
    {
        if (fetchSize <= 0) fetchSize = int.MaxValue;
        try
        {
            int n = 0;
            while (n < fetchSize && rows.TryNext(out var row))
            {
                w.Row(rows.Columns, row);
                n++;
            }
            if (rows.IsExhausted)
            {
                w.Completed(Completion.Select(rows.RowsRead));
                _fetches.Remove(id);
                rows.Dispose();
            }
        }
        catch
        {
            _fetches.Remove(id);
            rows.Dispose();
            throw;
        }
    }

    private ushort NextQueryId()
    {
        do
        {
            _lastQueryId = unchecked((ushort)(_lastQueryId + 1));
        } while (_lastQueryId == 0 || _fetches.ContainsKey(_lastQueryId));
        return _lastQueryId;
    }

    private void DisposeFetches()
    {
        foreach (var r in _fetches.Values) r.Dispose();
        _fetches.Clear();
    }

    #endregion

    #region Prepared plans

    /// <summary>3 PrepareExecuteFetch: Int16 fetch size, plan name, SQL ("PREPARE plan AS ..."), binds.
    /// Framed: ParamInfoPacket, RowDescription, QueryUniqueTag, rows, ["30 n"], ReadyForQuery.</summary>
    [Request(3)]
    private void PrepareExecuteFetch()
    {
        int fetchSize = _in.UInt16();
        var planName = _in.ShortString(Encoding);
        var sql = _in.LongString(Encoding);
        var binds = _in.Binds();
        Reply(framed: true, w =>
        {
            var plan = Engine.Prepare(planName, sql);
            w.ParamInfo(Engine.DescribeParameters(plan, binds));
            StartFetch(w, Engine.Execute(plan.Sql, Engine.DecodeBinds(plan, binds, 0)), fetchSize);
        });
    }

    /// <summary>4 ExecuteFetch: Int16 fetch size, plan name, binds. As 3 without ParamInfoPacket.</summary>
    [Request(4)]
    private void ExecuteFetch()
    {
        int fetchSize = _in.UInt16();
        var planName = _in.ShortString(Encoding);
        var binds = _in.Binds();
        Reply(framed: true, w =>
        {
            var plan = Engine.GetPlan(planName);
            StartFetch(w, Engine.Execute(plan.Sql, Engine.DecodeBinds(plan, binds, 0)), fetchSize);
        });
    }

    /// <summary>5 PrepareExecute: plan name, SQL, binds. ParamInfoPacket, [RowDescription + rows],
    /// CompletedResponse, ReadyForQuery.</summary>
    [Request(5)]
    private void PrepareExecute()
    {
        var planName = _in.ShortString(Encoding);
        var sql = _in.LongString(Encoding);
        var binds = _in.Binds();
        Reply(framed: false, w =>
        {
            var plan = Engine.Prepare(planName, sql);
            w.ParamInfo(Engine.DescribeParameters(plan, binds));
            using var r = Engine.Execute(plan.Sql, Engine.DecodeBinds(plan, binds, 0));
            WriteResult(w, r);
        });
    }

    /// <summary>6 Execute: plan name, binds. As 5 without ParamInfoPacket.</summary>
    [Request(6)]
    private void Execute()
    {
        var planName = _in.ShortString(Encoding);
        var binds = _in.Binds();
        Reply(framed: false, w =>
        {
            var plan = Engine.GetPlan(planName);
            using var r = Engine.Execute(plan.Sql, Engine.DecodeBinds(plan, binds, 0));
            WriteResult(w, r);
        });
    }

    /// <summary>7 PrepareBatch: plan name, SQL, Int32 row count, binds (row after row).
    /// ParamInfoPacket, CompletedResponse (sum of rows), ReadyForQuery.</summary>
    [Request(7)]
    private void PrepareBatch()
    {
        var planName = _in.ShortString(Encoding);
        var sql = _in.LongString(Encoding);
        int count = _in.Int32();
        var binds = _in.Binds();
        Reply(framed: false, w =>
        {
            var plan = Engine.Prepare(planName, sql);
            w.ParamInfo(Engine.DescribeParameters(plan, binds));
            w.Completed(Engine.ExecuteBatch(plan, binds, count));
        });
    }

    /// <summary>10 Batch: plan name, Int32 row count, binds. CompletedResponse, ReadyForQuery.</summary>
    [Request(10)]
    private void Batch()
    {
        var planName = _in.ShortString(Encoding);
        int count = _in.Int32();
        var binds = _in.Binds();
        Reply(framed: false, w =>
        {
            var plan = Engine.GetPlan(planName);
            w.Completed(Engine.ExecuteBatch(plan, binds, count));
        });
    }

    #endregion

    #region Other requests

    /// <summary>14 QueryLsn: Int64 LSN. No reply.</summary>
    [Request(14)]
    private void QueryLsn()
    {
        ClientLsn = _in.Int64();
    }

    /// <summary>'S' Sync: Int32 4. Answered with ReadyForQuery.</summary>
    [Request('S')]
    private void Sync()
    {
        _in.Int32();
        Reply(framed: false, _ => { });
    }

    /// <summary>'X' Terminate: Int32 4. The connection ends.</summary>
    [Request('X')]
    private void Terminate()
    {
        _closing = true;
    }

    #endregion
}
