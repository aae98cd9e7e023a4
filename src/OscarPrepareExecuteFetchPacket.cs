using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Prepares a select under a plan name, runs it with the bound values and returns the first
	/// FetchSize rows under a query id.
	/// </summary>
	internal sealed class OscarPrepareExecuteFetchPacket : RequestMessages
	{
		private const byte PrepareExecuteFetchTag = 3;
		private readonly int _fetchSize;
		private readonly byte[] _cmdBytes;
		private readonly byte[] _queryPlanBytes;
		private readonly object[] _binds;
		private readonly int[] _bindTypes;

		public OscarPrepareExecuteFetchPacket(int fetchSize, byte[] cmdBytes, byte[] queryPlanBytes, object[] binds, int[] bindTypes, ProtocolVersion protocolVersion)
		{
			_fetchSize = fetchSize;
			_cmdBytes = cmdBytes;
			_queryPlanBytes = queryPlanBytes;
			_binds = binds;
			_bindTypes = bindTypes;
		}

		protected override void WriteToStream(Stream outputStream)
		{
			OscarUtil.WriteByte(outputStream, PrepareExecuteFetchTag);
			OscarUtil.WriteInt16(outputStream, (short)_fetchSize);
			WritePlanName(outputStream, _queryPlanBytes);
			WriteCommand(outputStream, _cmdBytes);
			WriteBinds(outputStream, _binds, _bindTypes);
		}
	}
}
