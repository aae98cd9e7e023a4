// A stand-in for the Oscar database server, written for this project's tests and example.
// Transaction state beyond SQLite's own: the isolation level of the running transaction
// (SET TRANSACTION / BEGIN ... ISOLATION LEVEL, read back by SHOW TRANSACTION ISOLATION LEVEL) and
// the failed state 'E': with STMT_ROLLBACK = 0 an error inside a transaction aborts it, every later
// statement but COMMIT / ROLLBACK (both roll back) or ROLLBACK TO is refused with 25P02. With
// STMT_ROLLBACK = 1 only the failed statement is undone (SQLite's own statement rollback).

namespace OscarServer;

internal sealed partial class SqlEngine
{
    private bool _txFailed;

    /// <summary>Level set for the running transaction only; null = the session's.</summary>
    private string? _txIsolation;

    /// <summary>Called when a request fails; marks a running transaction failed unless STMT_ROLLBACK = 1.</summary>
    public void StatementFailed()
    {
        if (InTransaction && !(Settings.TryGetValue("STMT_ROLLBACK", out var v) && v.Trim() == "1"))
            _txFailed = true;
    }

    /// <summary>True while a transaction is open and aborted (the 'E' status).</summary>
    public bool TransactionFailed => _txFailed && InTransaction;

    [StatementHandler(1)]
    private StatementResult? HandleTransactionState(Statement st)
    {
        if (!InTransaction)
        {
            _txFailed = false;
            _txIsolation = null;
        }

        if (_txFailed)
        {
            if (st.Match(@"^ROLLBACK\s+TO\b").Success)
            {
                _txFailed = false;
                return null;
            }
            if (st.Match(@"^(COMMIT|END|ROLLBACK)(\s+(WORK|TRANSACTION))?$").Success)
            {
                MaterializeOpenResults();
                using (var cmd = Connection.CreateCommand())
                {
                    cmd.CommandText = "ROLLBACK";
                    cmd.ExecuteNonQuery();
                }
                _txFailed = false;
                _txIsolation = null;
                return StatementResult.Done();
            }
            throw new OscarSqlException("25P02", "current transaction is aborted, commands ignored until end of transaction block");
        }

        var begin = st.Match(@"^(BEGIN|START\s+TRANSACTION)\b(?<rest>.*)$");
        if (begin.Success && !InTransaction)
        {
            _txIsolation = IsolationIn(begin.Groups["rest"].Value);
            return null;
        }

        var set = st.Match(@"^SET\s+TRANSACTION\s+(?<rest>.*)$");
        if (set.Success)
        {
            if (!InTransaction)
                return StatementResult.Done().WithNotice("WARNING", "25P01", "SET TRANSACTION can only be used in transaction blocks");
            _txIsolation = IsolationIn(set.Groups["rest"].Value) ?? _txIsolation;
            return StatementResult.Done();
        }

        if (st.Match(@"^SHOW\s+TRANSACTION\s+ISOLATION\s+LEVEL$").Success)
        {
            string level = (InTransaction ? _txIsolation : null)
                ?? (Settings.TryGetValue("TRANSACTION_ISOLATION", out var s) ? s : "READ COMMITTED");
            var col = new ColumnInfo { Name = "TRANSACTION_ISOLATION", Label = "TRANSACTION_ISOLATION", Type = WireType.Of(Oid.Text) };
            return new StatementResult { Rows = ResultCursor.FromRows(new[] { col }, new[] { new object?[] { level.ToLowerInvariant() } }) };
        }
        return null;
    }

    private static string? IsolationIn(string text)
    {
        var m = System.Text.RegularExpressions.Regex.Match(text, @"ISOLATION\s+LEVEL\s+(?<level>READ\s+COMMITTED|READ\s+UNCOMMITTED|REPEATABLE\s+READ|SERIALIZABLE)",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        return m.Success ? System.Text.RegularExpressions.Regex.Replace(m.Groups["level"].Value.ToUpperInvariant(), @"\s+", " ") : null;
    }
}
