/*
 * Extension methods on OscarConnection create temporary CLOB, BLOB or BFILE objects through a
 * LargeObjectManager of the matching kind, each with caching on. They also expose the text
 * encodings of the connection's inner connector.
 */
using System.Text;

namespace System.Data.OscarClient
{
	public static class DbConnectionExtensions
	{
		public static OscarLob CreateTempClob(this OscarConnection connection)
		{
			LargeObjectManager largeObjectManager = new LargeObjectManager(connection, OscarLobType.CLOB_FUNC);
			return largeObjectManager.CreateTempLob(cache: true, 0);
		}

		public static OscarLob CreateTempBlob(this OscarConnection connection)
		{
			LargeObjectManager largeObjectManager = new LargeObjectManager(connection, OscarLobType.BLOB_FUNC);
			return largeObjectManager.CreateTempLob(cache: true, 0);
		}

		public static OscarLob CreateTempBFile(this OscarConnection connection)
		{
			LargeObjectManager largeObjectManager = new LargeObjectManager(connection, OscarLobType.BFILE_FUNC);
			return largeObjectManager.CreateTempLob(cache: true, 0);
		}

		/// <summary>
		/// The encodings are read from the inner connector on every call rather than stored here.
		/// </summary>
		public static Encoding GetBackendEncoding(this OscarConnection connection)
		{
			return connection.InnerConnector.Encodings.Backend;
		}

		public static Encoding GetFrontendEncoding(this OscarConnection connection)
		{
			return connection.InnerConnector.Encodings.Frontend;
		}
	}
}
