/*
 * Writes a request that runs a statement the server has already prepared: the execute tag, then
 * the plan name, then the bound values with their types.
 */
using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Runs a statement the server already prepared under the plan name.
	/// </summary>
	internal sealed class OscarExecutePacket : RequestMessages
	{
		private const byte ExecuteTag = 6;
		private readonly byte[] _queryPlanBytes;
		private readonly object[] _binds;
		private readonly int[] _bindTypes;

		public OscarExecutePacket(byte[] queryPlanBytes, object[] binds, int[] bindTypes, bool flag, ProtocolVersion protocolVersion)
		{
			_queryPlanBytes = queryPlanBytes;
			_binds = binds;
			_bindTypes = bindTypes;
		}

		/// <summary>
		/// The order is fixed: tag first, then plan name, then binds.
		/// </summary>
		protected override void WriteToStream(Stream outputStream)
		{
			OscarUtil.WriteByte(outputStream, ExecuteTag);
			WritePlanName(outputStream, _queryPlanBytes);
			WriteBinds(outputStream, _binds, _bindTypes);
		}
	}
}
