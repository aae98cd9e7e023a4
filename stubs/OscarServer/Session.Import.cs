// A stand-in for the Oscar database server, written for this project's tests and example.
// Bulk import (PROTOCOL.md, "Import"): a query whose text is "INSERT BULK table (col type, ...)"
// is answered with ImportHandlerData 'r' alone; the client then writes its rows raw on the socket
// ('D' + the column heads + the stream data of each row) and ends them with 'C'. The rows go into
// SQLite all or none, and the reply is a CompletedResponse with their count, then ReadyForQuery.

using System.Text.RegularExpressions;

namespace OscarServer;

internal sealed partial class Session
{
    private const byte ImportRowTag = (byte)'D';
    private const byte ImportEndTag = (byte)'C';

    private static readonly Regex InsertBulk = new(@"^INSERT\s+BULK\s", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Serves the query text when it is an INSERT BULK header (true), from the header to the final
    /// ReadyForQuery; any other text is left to the plain query path (false).
    /// </summary>
    private bool TryImport(string text)
    {
        var body = SqlText.StripLeadingComments(text).Trim().TrimEnd(';').Trim();
        if (!InsertBulk.IsMatch(body)) return false;

        ImportTarget target = null!;
        Exception? refused = null;
        try
        {
            if (Engine.TransactionFailed)
                throw new OscarSqlException("25P02", "current transaction is aborted, commands ignored until end of transaction block");
            target = Engine.PrepareImport(body);
        }
        catch (Exception e) when (e is not (IOException or ObjectDisposedException))
        {
            refused = e;
        }
        if (refused != null)
        {
            // A refused header is answered as a failed query; no row data follows it.
            Reply(framed: false, _ => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(refused).Throw());
            return true;
        }

        SetBusy(true);
        List<byte[]?[]> rows;
        try
        {
            var w = NewWriter();
            w.Byte(Tag.ImportHandlerData);
            Send(w.ToArray(), framed: false);
            rows = ReadImportRows(target.Columns.Count);
        }
        finally
        {
            SetBusy(false);
        }
        Reply(framed: false, w =>
        {
            long lastRowId = Engine.ImportRows(target, rows);
            w.Completed(Protocol >= 2 ? Completion.Insert(rows.Count, lastRowId) : new Completion("IB", rows.Count));
        });
        return true;
    }

    /// <summary>
    /// Reads row records up to the end marker: per row 'D', one head per column (Int16 length and
    /// bytes, -1 NULL, -2 stream value), then the chunks of each stream value (Int16 count and
    /// bytes) up to Int16 -2. Anything else cannot be skipped: the connection is answered and ended.
    /// </summary>
    private List<byte[]?[]> ReadImportRows(int columnCount)
    {
        var rows = new List<byte[]?[]>();
        while (true)
        {
            int tag = _in.Byte();
            if (tag == ImportEndTag) return rows;
            if (tag != ImportRowTag) throw ImportProtocolError($"unexpected byte {tag} in import data");

            var row = new byte[]?[columnCount];
            var streamed = new List<int>();
            for (int i = 0; i < columnCount; i++)
            {
                int length = _in.Int16();
                if (length == -1) row[i] = null;
                else if (length == -2) streamed.Add(i);
                else if (length >= 0) row[i] = _in.Bytes(length);
                else throw ImportProtocolError($"bad column length {length} in import data");
            }
            foreach (int i in streamed)
            {
                var data = new MemoryStream();
                int count;
                while ((count = _in.Int16()) != -2)
                {
                    if (count < 0) throw ImportProtocolError($"bad chunk length {count} in import data");
                    data.Write(_in.Bytes(count));
                }
                row[i] = data.ToArray();
            }
            rows.Add(row);
        }
    }

    /// <summary>Answers a malformed import with an error and ReadyForQuery; the session then ends.</summary>
    private InvalidDataException ImportProtocolError(string message)
    {
        var w = NewWriter();
        w.Error("08P01", message);
        w.ReadyForQuery(Engine.TransactionStatus, Server.Lsn);
        Send(w.ToArray(), framed: false);
        return new InvalidDataException(message);
    }
}
