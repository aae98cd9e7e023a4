namespace System.Data.OscarClient
{
	/// <summary>
	/// Runs a select and returns its first FetchSize rows under a query id that later
	/// OscarFetchMorePacket requests name.
	/// </summary>
	internal sealed class OscarSelectFetchPacket : RequestMessages
	{
		private const byte SelectFetchTag = 2;
		private readonly int _fetchSize;
		private readonly string _commandText;

		public OscarSelectFetchPacket(int fetchSize, string commandText)
		{
			_fetchSize = fetchSize;
			_commandText = commandText;
		}

		public override void WriteToStream(OscarConnector connector)
		{
			OscarEventLog.LogMethodEnterNewNet(LogLevel.Trace, "OscarSelectFetchPacket", _commandText);
			var stream = connector.Stream;
			OscarUtil.WriteByte(stream, SelectFetchTag);
			OscarUtil.WriteInt16(stream, (short)_fetchSize);
			OscarUtil.WriteString(_commandText, stream, connector.Encodings);
		}
	}
}
