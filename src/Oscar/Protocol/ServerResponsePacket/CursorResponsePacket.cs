using System.IO;

namespace System.Data.OscarClient.Oscar.Protocol.ServerResponsePacket
{
	/// <summary>
	/// Names the cursor a statement opened: a zero-terminated string.
	/// </summary>
	internal class CursorResponsePacket : BasePacket
	{
		protected readonly Encodings Encodings;
		protected string CursorName;

		public CursorResponsePacket(Stream stream, Encodings encodings)
			: base(stream)
		{
			Encodings = encodings;
		}

		public virtual void receiveFrom()
		{
			CursorName = OscarUtil.ReadString(Stream, Encodings);
		}

		public string getCursorName()
		{
			return CursorName;
		}
	}
}
