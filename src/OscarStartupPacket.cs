using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// First message of a connection: Int32 length, Int32 protocol version, then the user and the
	/// database as strings, closed by a zero byte.
	/// </summary>
	internal sealed class OscarStartupPacket : RequestMessages
	{
		public override void WriteToStream(OscarConnector connector)
		{
			var body = new MemoryStream();
			OscarUtil.WriteInt32(body, (int)connector.ProtocolVersion);
			OscarUtil.WriteString(connector.UserId ?? string.Empty, body, connector.Encodings);
			OscarUtil.WriteString(connector.Database ?? string.Empty, body, connector.Encodings);
			body.WriteByte(0);
			OscarUtil.WriteInt32(connector.Stream, (int)body.Length + 4);
			body.WriteTo(connector.Stream);
		}
	}
}
