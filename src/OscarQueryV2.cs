/*
 * Serializes a simple query request onto the connector's stream: a one-byte command tag of 1, the
 * query type as a 16-bit integer, then the command text in the backend encoding followed by a zero
 * byte. Nothing is flushed or read back here.
 */
using System;
using System.IO;
using System.Data.OscarClient.Oscar.Protocol;

namespace System.Data.OscarClient
{
	internal sealed class OscarQueryV2 : RequestMessages
	{
		private readonly Int32 _queryType;
		private readonly String _commandText;
		private readonly Byte _commandTag = 1;

		public OscarQueryV2(Int32 queryType, String commandText)
		{
			_queryType = queryType;
			_commandText = commandText;
		}

		public override void WriteToStream(OscarConnector connector)
		{
			OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "OscarQueryV2", "------Start------");
			OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "commandTag", _commandTag.ToString());
			OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "commandText", _commandText.ToString());

			var encodedCommandText = connector.Encodings.Backend.GetBytes(_commandText);
			var stream = connector.Stream;

			//command tag
			OscarUtil.WriteByte(stream, _commandTag);

			//query type
			OscarUtil.WriteInt16(stream, (Int16)_queryType);

			//query text
			stream.Write(encodedCommandText, 0, encodedCommandText.Length);
			// The zero byte marks the end of the text, since no length is written before it.
			OscarUtil.WriteByte(stream, 0);

			OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "OscarQueryV2", "------End------");
		}
	}
}
