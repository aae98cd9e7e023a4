using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Sent in place of the startup packet on a second connection: it asks the server to cancel
	/// the request running in the session that BackendKeyData named.
	/// </summary>
	internal sealed class OscarCancelRequest : RequestMessages
	{
		private const int CancelRequestCode = 80877102;
		private readonly int _pid;
		private readonly int _key;

		public OscarCancelRequest(int pid, int key)
		{
			_pid = pid;
			_key = key;
		}

		protected override void WriteToStream(Stream outputStream)
		{
			OscarUtil.WriteInt32(outputStream, 16);
			OscarUtil.WriteInt32(outputStream, CancelRequestCode);
			OscarUtil.WriteInt32(outputStream, _pid);
			OscarUtil.WriteInt32(outputStream, _key);
		}
	}
}
