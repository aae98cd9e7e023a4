/*
 * Carries per-command state for a connector: SQL text, timeout, import source, copy buffer size,
 * received copy data and imported row count. ResetResponses restores the text, the timeout and the
 * row count to their defaults, but leaves the stream, the buffer size and the received data
 * untouched.
 */
namespace System.Data.OscarClient
{
    internal sealed class OscarMediator
    {
        private IO.Stream _importStream;
        private byte[] _receivedCopyData;
        /// <summary>
        /// Stays null until a completed import response reports a row count.
        /// </summary>
        private int? _affectedCountImportData;

        public int? AffectedCountImportData
        {
#pragma warning disable PublicApiAnalysisCop // Public API not in list
            get => (this._affectedCountImportData);
            set => (this._affectedCountImportData) = (value);
#pragma warning restore PublicApiAnalysisCop // Public API not in list
        }
        private string _sqlSent;
        private int _commandTimeout;
        /// <summary>
        /// Chunk size that ImportData uses when reading from ImportStream.
        /// </summary>
        private int _copyBufferSize = 8192;

        public OscarMediator()
        {
            _sqlSent = string.Empty;
            _commandTimeout = 120;
        }

        public void ResetResponses()
        {
            this._sqlSent = string.Empty;
            this._commandTimeout = 120;
            this._affectedCountImportData = null;
        }

        public string SqlSent
        {
            get => (this._sqlSent);
            set => (this._sqlSent) = (value);
        }

        public int CommandTimeout
        {
            get => (this._commandTimeout);
            set => (this._commandTimeout) = (value);
        }

        public IO.Stream ImportStream
        {
            get => (this._importStream);
            set => (this._importStream) = (value);
        }

        public int CopyBufferSize
        {
            get => (this._copyBufferSize);
            set => (this._copyBufferSize) = (value);
        }

        public byte[] ReceivedCopyData
        {
            get
            {
                // The getter is read-once: it hands back the stored bytes and clears the field, so
                // a second read returns null until a new value is set.
                byte[] copyData = this._receivedCopyData;
                this._receivedCopyData = null;
                return copyData;
            }
            set => (this._receivedCopyData) = (value);
        }
    }
}
