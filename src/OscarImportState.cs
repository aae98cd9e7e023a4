/*
 * Drives the client side of a data import on one connector: it streams the caller's data to the
 * server, sends an end marker, then reads the server's replies. ImportData writes a leading 'h'
 * byte, copies Mediator.ImportStream onto the connector stream in CopyBufferSize chunks, and
 * finishes through SendImportDone. SendImportHandlerDone instead sends 'C' and adds the reported
 * row counts to the mediator.
 */
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace System.Data.OscarClient
{
    /// <summary>
    /// This handles the Import server state.
    /// </summary>
    internal sealed class OscarImportState : OscarState
    {
        /// <summary>
        /// This is the single shared instance; the private constructor prevents any other from
        /// being created, and the class holds no per-connection fields.
        /// </summary>
        public static readonly OscarImportState Instance = new OscarImportState();

        private OscarImportState()
        {
        }

        #region SQL Execution

        public override void ImportData(OscarConnector innerConnector)
        {
            System.IO.Stream from = innerConnector.Mediator.ImportStream;
            System.IO.Stream to = innerConnector.Stream;
            // The import source must be set on the mediator before this call.
            if (from == null)
            {
                throw new OscarException("The Import data hadn't been ready!");
            }

            to.WriteByte((byte)'h');

            int bufferSize = innerConnector.Mediator.CopyBufferSize;
            var buffer = new byte[bufferSize];

            int len;
            // A read of 0 bytes ends the copy; with CopyBufferSize at 0 that happens at once and
            // no data is sent.
            while ((len = from.Read(buffer, 0, bufferSize)) > 0)
            {
                SendImportData(innerConnector, buffer, 0, len);
            }

            SendImportDone(innerConnector);
        }

        public override void SendImportData(OscarConnector innerConnector, byte[] buf, int off, int len)
        {
            innerConnector.Stream.Write(buf, off, len);
        }

        public override void SendImportDone(OscarConnector innerConnector)
        {
            System.IO.Stream to = innerConnector.Stream;

            // The four-byte trailer is written and then flushed before replies are read, because
            // the chunks written earlier are not flushed on their own.
            to.WriteByte((byte)'\0');
            to.WriteByte((byte)'h');
            to.WriteByte((byte)'\n');
            to.WriteByte((byte)'\0');
            to.Flush();

            ProcessBackendResponses(innerConnector);
        }

        public override void SendImportHandlerDone(OscarConnector innerConnector)
        {
            System.IO.Stream pgStream = innerConnector.Stream;
            pgStream.WriteByte((byte)'C');
            pgStream.Flush();

            // Row counts add onto the mediator's total, which starts from null; for example,
            // replies of 3 and 5 rows give 8. Replies without a count are skipped.
            foreach (var responseObject in ProcessBackendResponsesEnum(innerConnector))
                if (responseObject is CompletedResponse crsp)
                    if (crsp.RowsAffected.HasValue)
#pragma warning disable PublicApiAnalysisCop // Public API not in list
                        innerConnector.Mediator.AffectedCountImportData = innerConnector.Mediator.AffectedCountImportData.GetValueOrDefault() + crsp.RowsAffected.Value;
#pragma warning restore PublicApiAnalysisCop // Public API not in list

            string completedMessage = SqlStrings.LogResponseCompleted(nameof(SendImportHandlerDone), innerConnector?.Id ?? 0);
            OscarLogger.LogDebug(completedMessage);
            innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(completedMessage);
        }

        #endregion
    }
}
