
namespace System.Data.OscarClient
{
	/// <summary>
	/// Hands out large-object handles that all share one Fastpath bound to a single connection and
	/// lob type.
	/// </summary>
	internal class LargeObjectManager
	{
		#region Fields

		private readonly Fastpath fp;

		#endregion

		#region Constructors

		private LargeObjectManager()
		{
		}


		/// <summary>
		/// Create a LargeObject API for the Connection.  All LO methods will be
		/// executed against this connection.
		/// </summary>
		public LargeObjectManager(OscarConnection conn, OscarLobType lobType)
		{
			this.fp = new Fastpath(conn, lobType);
		}

		#endregion

		/// <summary>
		/// Handle for a large object stored in a table column, identified by table oid and column
		/// index.
		/// </summary>
		internal OscarLob CreatePersistLob(long tableoid, int colindex)
		{
			OscarLob lob = new OscarLob(fp, tableoid, colindex);
			return lob;
		}

		internal OscarLob CreateByLocator(string locatorStr)
		{
			OscarLob lob = new OscarLob(this.fp, locatorStr);

			return lob;
		}

		/// <summary>
		/// Handle for a temporary large object; cache and duration are passed through unchanged.
		/// </summary>
		internal OscarLob CreateTempLob(bool cache, int duration)
		{
			OscarLob lob = new OscarLob(this.fp, cache, duration);

			return lob;
		}
	} // LargeObjectManager
} // System.Data.OscarClient
