using System.Collections.Generic;
using System.Data.OscarClient.Oscar.Protocol;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Logged in and idle: each query is written as the packet ProtocolFactory picks for it, and
	/// the replies are read lazily by the caller.
	/// </summary>
	internal sealed class OscarReadyState : OscarState
	{
		private readonly string CLASSNAME = "OscarReadyState";

		private OscarReadyState() { }

		public static readonly OscarReadyState Instance = new OscarReadyState();

		public override IEnumerable<IServerResponseObject> QueryEnum(OscarConnector innerConnector, string commandText, object[] m_binds, int[] m_binds_type, int fetchsize, byte[] queryID, int arrayBindCount)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "QueryEnum");
			OscarLogger.LogSQL(commandText);
			RequestMessages packet = ProtocolFactory.Instance.CreateQueryPacket(innerConnector, commandText, m_binds, m_binds_type, fetchsize, queryID, arrayBindCount);
			innerConnector.Mediator.SqlSent = commandText;
			packet.WriteToStream(innerConnector);
			innerConnector.Stream.Flush();
			return ProcessBackendResponsesEnum(innerConnector, packet);
		}
	}
}
