/*
 * A single shared Instance builds protocol packets for a connector. Cursor response packets use
 * the V2 class once the connector's protocol version reaches PROTOCOL_V2. For outgoing statements,
 * CreateQueryPacket checks its inputs and hands the SQL text to SqlPacketParser, which classifies
 * it. Building that parser can also read the connector's query-plan cache and write its
 * LastRequest. The chosen PacketTypes value is then mapped to one request message class, and any
 * value not listed falls back to a version-2 plain query.
 */
using System.Data.OscarClient.Oscar.Protocol.RequestMessage;
using System.Data.OscarClient.Oscar.Protocol.ServerResponsePacket;
using System.IO;

namespace System.Data.OscarClient.Oscar.Protocol
{
    /// <summary>
    /// 创建Query协议包解析工厂类
    /// </summary>
    partial class ProtocolFactory
    {
        public static readonly ProtocolFactory Instance = new ProtocolFactory();
    }
    /// <summary>
    /// 服务端响应CursorPacket
    /// </summary>
    partial class ProtocolFactory
    {
        /// <summary>
        /// 创建Cursor响应协议包
        /// </summary>
        public CursorResponsePacket CreateCursorResponsePacket(Stream stream, OscarConnector innerConnector)
        {
            // The comparison is >=, so any protocol version ordered after PROTOCOL_V2 also gets
            // the V2 packet; only earlier versions get the base class.
            if (innerConnector.ProtocolVersion >= ProtocolVersion.PROTOCOL_V2)
                return new CursorResponsePacketV2(stream, innerConnector.Encodings);
            else return new CursorResponsePacket(stream, innerConnector.Encodings);
        }
    }
    /// <summary>
    /// 服务端响应AuthenticationPacket
    /// </summary>
    partial class ProtocolFactory
    {
        /// <summary>
        /// 创建响应协议包
        /// </summary>
        public AuthenticationPacket CreateAuthticationPacket(Stream stream, ref OscarConnector innerConnector, ProtocolVersion protocolVersion)
        {
            // The ref parameter lets the AuthenticationPacket constructor assign a different
            // connector to the caller's variable, and that change reaches the original caller
            // through this method's own ref.
            return new AuthenticationPacket(stream, ref innerConnector, protocolVersion);
        }
    }
    /// <summary>
    /// 客户端发送RequestMessage协议包
    /// </summary>
    partial class ProtocolFactory
    {
        /// <summary>
        /// 创建Query请求数据包
        /// </summary>
        internal RequestMessages CreateQueryPacket(OscarConnector innerConnector, string cmd, object[] m_binds, int[] m_bind_types, int fetchsize, byte[] queryID, int arrayBindCount)
        {
            // The checks run in order: null connector, then an unassigned protocol version, then
            // blank SQL. Each failure throws before the parser touches connector state.
            if (innerConnector == null) throw new ArgumentNullException(nameof(innerConnector), "innerConnector is null in CreateQueryPacket.");
            if (innerConnector.ProtocolVersion == ProtocolVersion.PROTOCOL_UNASSIGNED) throw new ArgumentNullException(nameof(innerConnector), "the version of innerConnector is null in CreateQueryPacket.");
            if (cmd.IsNullOrWhiteSpace()) throw new ArgumentNullException(nameof(cmd), "cmd is null in CreateQueryPacket.");
            // The parser does its work in its constructor. A positive arrayBindCount makes it pick
            // the batch variants, and for prepared statements it may register the plan on
            // innerConnector.LastRequest as a side effect.
            var sqlStatement = new SqlPacketParser(innerConnector, cmd, queryID, fetchsize, arrayBindCount > 0);
            switch (sqlStatement.PacketType)
            {
                // QUERY_V1 is produced only when the connector speaks PROTOCOL_V1, and then only
                // the raw text is sent.
                case PacketTypes.QUERY_V1: return new OscarQuery(cmd);
                // FETCH_MORE is chosen only when the caller passed a queryID and a positive
                // fetchsize, so the existing queryID is reused rather than any SQL bytes.
                case PacketTypes.FETCH_MORE: return new OscarFetchMorePacket(queryID, fetchsize, false);
                // Prepare variants carry both the encoded statement text (CmdBytes) and the
                // encoded plan name, so the server receives the SQL together with the name to
                // store it under.
                case PacketTypes.PREPARE_EXECUTE_FETCH: return new OscarPrepareExecuteFetchPacket(fetchsize, sqlStatement.CmdBytes, sqlStatement.QueryPlanBytes, m_binds, m_bind_types, innerConnector.ProtocolVersion);
                // Execute variants carry only the plan name bytes; the parser leaves CmdBytes
                // unset on these paths.
                case PacketTypes.EXECUTE_FETCH: return new OscarExecuteFetchPacket(fetchsize, sqlStatement.QueryPlanBytes, m_binds, m_bind_types, true, innerConnector.ProtocolVersion);
                case PacketTypes.PREPARE_EXECUTE: return new OscarPrepareExecutePacket(sqlStatement.CmdBytes, sqlStatement.QueryPlanBytes, m_binds, m_bind_types, innerConnector.ProtocolVersion);
                // Batch variants additionally receive arrayBindCount, which is the number of rows
                // of bound values.
                case PacketTypes.PREPARE_BATCH: return new OscarPrepareBatchPacket(sqlStatement.CmdBytes, sqlStatement.QueryPlanBytes, m_binds, m_bind_types, arrayBindCount, innerConnector.ProtocolVersion);
                case PacketTypes.EXECUTE: return new OscarExecutePacket(sqlStatement.QueryPlanBytes, m_binds, m_bind_types, true, innerConnector.ProtocolVersion);
                case PacketTypes.BATCH: return new OscarBatchPacket(sqlStatement.QueryPlanBytes, m_binds, m_bind_types, arrayBindCount, innerConnector.ProtocolVersion);
                // SELECT_FETCH sends the plain command text with the fetch size; no plan name is
                // involved.
                case PacketTypes.SELECT_FETCH: return new OscarSelectFetchPacket(fetchsize, cmd);
                // QUERY_V2 shares the default branch, so any PacketTypes value not listed above
                // also becomes OscarQueryV2 with a first argument of 0.
                case PacketTypes.QUERY_V2:
                default: return new OscarQueryV2(0, cmd);
            }
        }
    }
}
