namespace System.Data.OscarClient
{
	/// <summary>
	/// Takes over the server transaction of a connection whose local transaction was cancelled on
	/// promotion: it is prepared under a generated name, then committed or rolled back as
	/// prepared, or directly when it was never prepared.
	/// </summary>
	internal class OscarTransactionCallbacks : IOscarTransactionCallbacks
	{
		#region Fields

		private static readonly string CLASSNAME = "OscarTransactionCallbacks";

		/// <summary>
		/// Held apart from the connection, which may be closed before the outcome is known.
		/// </summary>
		private OscarConnector _connector;

		private string _txName;

		private bool _prepared;

		#endregion

		#region Constructors

		public OscarTransactionCallbacks(OscarConnection connection)
		{
			_connector = connection.InnerConnector;
		}

		#endregion

		#region IOscarTransactionCallbacks

		/// <summary>
		/// Letters and digits only, so it can stand as a literal in the PREPARED statements.
		/// </summary>
		public string GetName()
		{
			if (_txName == null)
				_txName = "OSCARCLIENT" + Guid.NewGuid().ToString("N");
			return _txName;
		}

		public void PrepareTransaction()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "PrepareTransaction");
			Run("PREPARE TRANSACTION '" + GetName() + "'");
			_prepared = true;
		}

		public void CommitTransaction()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "CommitTransaction");
			Run(_prepared ? "COMMIT PREPARED '" + GetName() + "'" : "COMMIT");
		}

		public void RollbackTransaction()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "RollbackTransaction");
			Run(_prepared ? "ROLLBACK PREPARED '" + GetName() + "'" : "ROLLBACK");
		}

		public void Dispose()
		{
			_connector = null;
		}

		#endregion

		#region Helpers

		private void Run(string statement)
		{
			if (_connector == null)
				throw new InvalidOperationException(SqlStrings.TransactionIsNullConnection);
			using (OscarCommand cmd = new OscarCommand(statement, _connector))
			{
				cmd.ExecuteBlind();
			}
		}

		#endregion
	}
}
