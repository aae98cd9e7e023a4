/*
 * Serializes a batch run of a prepared plan. WriteToStream writes a one-byte tag, the plan name
 * taken from the stored bytes, the row count, and then the bound values with their types, in that
 * fixed order.
 */
using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Runs a prepared statement once for each of the arrayBindCount rows of bound values.
	/// </summary>
	internal sealed class OscarBatchPacket : RequestMessages
	{
		private const byte BatchTag = 10;
		private readonly byte[] _queryPlanBytes;
		private readonly object[] _binds;
		private readonly int[] _bindTypes;
		private readonly int _arrayBindCount;

		public OscarBatchPacket(byte[] queryPlanBytes, object[] binds, int[] bindTypes, int arrayBindCount, ProtocolVersion protocolVersion)
		{
			_queryPlanBytes = queryPlanBytes;
			_binds = binds;
			_bindTypes = bindTypes;
			_arrayBindCount = arrayBindCount;
		}

		protected override void WriteToStream(Stream outputStream)
		{
			OscarUtil.WriteByte(outputStream, BatchTag);
			WritePlanName(outputStream, _queryPlanBytes);
			// The row count is written ahead of the bound values it describes.
			OscarUtil.WriteInt32(outputStream, _arrayBindCount);
			WriteBinds(outputStream, _binds, _bindTypes);
		}
	}
}
