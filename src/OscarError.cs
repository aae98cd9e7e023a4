using System.IO;

namespace System.Data.OscarClient
{
    /// <summary>
    /// An error or notice the server sent (ErrorResponse / NoticeResponse).
    /// </summary>
    public sealed class OscarError
    {
        /// <summary>
        /// Reads the body of the reply: severity, code and message, each a 0-terminated string in
        /// the backend encoding.
        /// </summary>
        internal OscarError(OscarConnector connector, Stream stream)
        {
            Severity = OscarUtil.ReadString(stream, connector.Encodings);
            Code = OscarUtil.ReadString(stream, connector.Encodings);
            ErrorMessage = OscarUtil.ReadString(stream, connector.Encodings);
        }

        /// <summary>
        /// ERROR, WARNING or NOTICE.
        /// </summary>
        public string Severity { get; }

        /// <summary>
        /// The five-character SQLSTATE-like code.
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// The message text.
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// The SQL that was sent when the error came back.
        /// </summary>
        public string ErrorSql { get; internal set; }
    }
}
