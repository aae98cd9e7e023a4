/*
 * Writes one request as a tag byte, then the plan name, the command bytes and the bound values
 * with their types, in that order; the constructor only keeps these, and WriteToStream reads them
 * back.
 */
using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Prepares a statement under a plan name and runs it once with the bound values.
	/// </summary>
	internal sealed class OscarPrepareExecutePacket : RequestMessages
	{
		private const byte PrepareExecuteTag = 5;
		private readonly byte[] _cmdBytes;
		private readonly byte[] _queryPlanBytes;
		private readonly object[] _binds;
		private readonly int[] _bindTypes;

		public OscarPrepareExecutePacket(byte[] cmdBytes, byte[] queryPlanBytes, object[] binds, int[] bindTypes, ProtocolVersion protocolVersion)
		{
			_cmdBytes = cmdBytes;
			_queryPlanBytes = queryPlanBytes;
			_binds = binds;
			_bindTypes = bindTypes;
		}

		protected override void WriteToStream(Stream outputStream)
		{
			// Tag 5 has no fetch size after it, unlike tag 3 in the prepare-execute-fetch request.
			OscarUtil.WriteByte(outputStream, PrepareExecuteTag);
			WritePlanName(outputStream, _queryPlanBytes);
			WriteCommand(outputStream, _cmdBytes);
			WriteBinds(outputStream, _binds, _bindTypes);
		}
	}
}
