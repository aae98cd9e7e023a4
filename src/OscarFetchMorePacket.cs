/*
 * Request packet that either asks the server for more rows of an open query or closes it, chosen
 * by the finished flag. The body is a one-byte command tag followed by the first two bytes of the
 * query id. A fetch-more packet then adds the fetch size as a 16-bit integer. When protocol
 * logging is enabled, the tag and the query id bytes are passed to the trace log before the packet
 * is written.
 */
using System.IO;
using System.Data.OscarClient.Oscar.Protocol;

namespace System.Data.OscarClient
{
    /// <summary>
    /// fetch message
    /// </summary>
    internal sealed class OscarFetchMorePacket : RequestMessages
    {
        readonly byte[] _queryId;
        readonly int _fetchSize;
        readonly bool _finished;
        /// <summary>
        /// Tags are written raw as the first byte, 8 to fetch and 9 to close; unlike the execute
        /// and flush messages, no length field follows.
        /// </summary>
        readonly byte _fetchMoreTag=8;
        readonly byte _fetchCloseTag = 9;

        /// <summary>
        /// construct function
        /// </summary>
        /// <param name="queryId"></param>
        /// <param name="fetchSize"></param>
        /// <param name="finished"></param>
        public OscarFetchMorePacket(byte[] queryId,int fetchSize,bool finished)
        {
            _queryId = queryId;
            _fetchSize = fetchSize;
            _finished = finished;
        }

        /// <summary>
        /// write message into byte stream
        /// </summary>
        /// <param name="outputStream"></param>
        protected override void WriteToStream(Stream outputStream)
        {
            if (_finished)
            {
                if (OscarEventLog.LogProtocolEnabled())
                {
                    OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "OscarFetchClosePacket", "------Start------");
                    OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "commandTag", _fetchCloseTag.ToString());
                    // Query id bytes rendered as space-separated decimals, e.g. {1, 42} becomes "1
                    // 42 ".
                    string queryIdString = string.Empty;
                    foreach (byte b in _queryId)
                    {
                        queryIdString += b.ToString() + " ";
                    }
                    OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "queryId", queryIdString);
                }

                outputStream.WriteByte(_fetchCloseTag);
                // Only two id bytes go on the wire, so queryId must hold at least two bytes or
                // Stream.Write throws.
                outputStream.Write(_queryId,0,2);

                OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "OscarFetchClosePacket", "------End------");
            }
            else
            {
                if (OscarEventLog.LogProtocolEnabled())
                {
                    OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "OscarFetchMorePacket", "------Start------");
                    OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "commandTag", _fetchMoreTag.ToString());
                    string queryIdString = string.Empty;
                    foreach (byte b in _queryId)
                    {
                        queryIdString += b.ToString() + " ";
                    }
                    OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "queryId", queryIdString);
                }

                outputStream.WriteByte(_fetchMoreTag);
                outputStream.Write(_queryId, 0, 2);
                // The cast keeps only the low 16 bits, so a fetch size of 40000 is sent as -25536.
                OscarUtil.WriteInt16(outputStream,(short)_fetchSize);

                OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "OscarFetchMorePacket", "------End------");
            }
            
        }


    }
     
}
