/*
 * Writes a sync message: the head byte, then length 4, which counts only the length field itself,
 * since no body follows.
 */
using System.IO;

namespace System.Data.OscarClient
{
	internal sealed class OscarSync : RequestMessages
	{
		protected override void WriteToStream(Stream outputStream)
		{
			outputStream.WriteByte((byte)PackageHead.MessageSync);
			OscarUtil.WriteInt32(outputStream, 4);
		}
	}
}
