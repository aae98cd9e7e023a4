using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Runs a select the server already prepared under the plan name and returns the first
	/// FetchSize rows under a query id.
	/// </summary>
	internal sealed class OscarExecuteFetchPacket : RequestMessages
	{
		private const byte ExecuteFetchTag = 4;
		private readonly int _fetchSize;
		private readonly byte[] _queryPlanBytes;
		private readonly object[] _binds;
		private readonly int[] _bindTypes;

		public OscarExecuteFetchPacket(int fetchSize, byte[] queryPlanBytes, object[] binds, int[] bindTypes, bool flag, ProtocolVersion protocolVersion)
		{
			_fetchSize = fetchSize;
			_queryPlanBytes = queryPlanBytes;
			_binds = binds;
			_bindTypes = bindTypes;
		}

		protected override void WriteToStream(Stream outputStream)
		{
			OscarUtil.WriteByte(outputStream, ExecuteFetchTag);
			OscarUtil.WriteInt16(outputStream, (short)_fetchSize);
			WritePlanName(outputStream, _queryPlanBytes);
			WriteBinds(outputStream, _binds, _bindTypes);
		}
	}
}
