using System.Data.OscarClient.Oscar.Protocol;
using System.IO;

namespace System.Data.OscarClient.Oscar
{
    /// <summary>
    /// This class sends an internal Oscar command carrying the last query lsn
    /// </summary>
    internal class OscarQueryLsn : ClientMessage
    {
        private readonly long _lsn;

        public OscarQueryLsn(long lsn) => (_lsn) = (lsn);

        public override void WriteToStream(Stream stream)
        {
            // The leading byte is the internal request code and must precede the LSN, since the
            // server reads the code first.
            OscarUtil.WriteByte(stream, 14);
            // The LSN is written as a full 64-bit value, with no truncation or range check.
            OscarUtil.WriteInt64(stream, _lsn);
        }
    }
}
