using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Prepares a statement under a plan name and runs it once for each of the arrayBindCount
	/// rows of bound values, which follow one row after another.
	/// </summary>
	internal sealed class OscarPrepareBatchPacket : RequestMessages
	{
		private const byte PrepareBatchTag = 7;
		private readonly byte[] _cmdBytes;
		private readonly byte[] _queryPlanBytes;
		private readonly object[] _binds;
		private readonly int[] _bindTypes;
		private readonly int _arrayBindCount;

		public OscarPrepareBatchPacket(byte[] cmdBytes, byte[] queryPlanBytes, object[] binds, int[] bindTypes, int arrayBindCount, ProtocolVersion protocolVersion)
		{
			_cmdBytes = cmdBytes;
			_queryPlanBytes = queryPlanBytes;
			_binds = binds;
			_bindTypes = bindTypes;
			_arrayBindCount = arrayBindCount;
		}

		protected override void WriteToStream(Stream outputStream)
		{
			OscarUtil.WriteByte(outputStream, PrepareBatchTag);
			WritePlanName(outputStream, _queryPlanBytes);
			WriteCommand(outputStream, _cmdBytes);
			OscarUtil.WriteInt32(outputStream, _arrayBindCount);
			WriteBinds(outputStream, _binds, _bindTypes);
		}
	}
}
