using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Base of every message the client sends. A message writes itself either through the
	/// connector (when it needs the encodings) or straight to the stream.
	/// </summary>
	internal abstract class RequestMessages
	{
		public virtual void WriteToStream(OscarConnector connector)
		{
			WriteToStream(connector.Stream);
		}

		/// <summary>
		/// Messages that override the connector overload never reach this one.
		/// </summary>
		protected virtual void WriteToStream(Stream outputStream)
		{
		}

		/// <summary>
		/// Bind types and bind values go as two lists, the way OscarParameterCollection keeps
		/// them: Int16 count and Int32 codes, then Int16 count and Int32-length-prefixed values
		/// (-1 for a null entry).
		/// </summary>
		protected static void WriteBinds(Stream stream, object[] binds, int[] bindTypes)
		{
			int typeCount = bindTypes == null ? 0 : bindTypes.Length;
			OscarUtil.WriteInt16(stream, (short)typeCount);
			for (int i = 0; i < typeCount; i++)
				OscarUtil.WriteInt32(stream, bindTypes[i]);
			int valueCount = binds == null ? 0 : binds.Length;
			OscarUtil.WriteInt16(stream, (short)valueCount);
			for (int i = 0; i < valueCount; i++)
			{
				// Number encodings arrive as sbyte[]; the runtime lets them pass as byte[].
				byte[] value = (byte[])(Array)binds[i];
				if (value == null)
				{
					OscarUtil.WriteInt32(stream, -1);
					continue;
				}
				OscarUtil.WriteInt32(stream, value.Length);
				stream.Write(value, 0, value.Length);
			}
		}

		protected static void WritePlanName(Stream stream, byte[] queryPlanBytes)
		{
			OscarUtil.WriteInt16(stream, (short)queryPlanBytes.Length);
			stream.Write(queryPlanBytes, 0, queryPlanBytes.Length);
		}

		protected static void WriteCommand(Stream stream, byte[] cmdBytes)
		{
			OscarUtil.WriteInt32(stream, cmdBytes.Length);
			stream.Write(cmdBytes, 0, cmdBytes.Length);
		}
	}
}
