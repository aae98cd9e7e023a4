using System.IO;

namespace System.Data.OscarClient.Oscar.Protocol.ServerResponsePacket
{
	/// <summary>
	/// From protocol V2 on the cursor name carries an Int16 length instead of a terminator.
	/// </summary>
	internal class CursorResponsePacketV2 : CursorResponsePacket
	{
		public CursorResponsePacketV2(Stream stream, Encodings encodings)
			: base(stream, encodings)
		{
		}

		public override void receiveFrom()
		{
			int length = OscarUtil.ReadInt16(Stream);
			CursorName = Encodings.Backend.GetString(OscarUtil.ReadBytes(Stream, length));
		}
	}
}
