using System.IO;

namespace System.Data.OscarClient.Oscar.Protocol
{
	/// <summary>
	/// Base of the internal requests that go straight to the stream and expect no reply.
	/// </summary>
	internal abstract class ClientMessage
	{
		public abstract void WriteToStream(Stream stream);
	}
}
