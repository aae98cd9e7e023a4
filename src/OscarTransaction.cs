using System.Data.Common;

namespace System.Data.OscarClient
{
	/// <summary>
	/// A local transaction on one physical connection. It begins on the server when it is
	/// created, and it stays registered as the connector's transaction until it is committed,
	/// rolled back or cancelled.
	/// </summary>
	public sealed class OscarTransaction : DbTransaction
	{
		#region Fields

		private static readonly string CLASSNAME = "OscarTransaction";

		private OscarConnection _connection;

		/// <summary>
		/// Held apart from the connection, so the transaction can still end after the connection
		/// was closed inside a TransactionScope.
		/// </summary>
		private OscarConnector _connector;

		private readonly IsolationLevel _isolationLevel;

		#endregion

		#region Constructors

		/// <summary>
		/// Sends BEGIN and the isolation level in one batch. Unspecified runs as ReadCommitted;
		/// Chaos and Snapshot are refused before anything is sent.
		/// </summary>
		internal OscarTransaction(OscarConnection connection, IsolationLevel level)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "OscarTransaction");
			if (level == IsolationLevel.Unspecified)
				level = IsolationLevel.ReadCommitted;
			string levelText = GetIsolationLevelText(level);
			OscarConnector connector = connection.InnerConnector;
			if (connector.Transaction != null)
				throw new InvalidOperationException(SqlStrings.NoNestedTransactions);

			using (OscarCommand cmd = new OscarCommand("BEGIN;SET TRANSACTION ISOLATION LEVEL " + levelText + ";", connector))
			{
				cmd.ExecuteBlind();
			}

			_connection = connection;
			_connector = connector;
			_isolationLevel = level;
			connector.Transaction = this;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The connection the transaction was begun on; null once it has ended.
		/// </summary>
		public new OscarConnection Connection => _connection;

		protected override DbConnection DbConnection => _connection;

		public override IsolationLevel IsolationLevel => _isolationLevel;

		/// <summary>
		/// True until the transaction is committed, rolled back or cancelled.
		/// </summary>
		internal bool IsValid => _connector != null;

		#endregion

		#region Methods

		public override void Commit()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "Commit");
			End("COMMIT");
		}

		public override void Rollback()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "Rollback");
			End("ROLLBACK");
		}

		/// <summary>
		/// Drops the transaction without telling the server: the work on the server is left as
		/// it is, for whoever took it over (a promoted transaction, or a closed connector).
		/// </summary>
		internal void Cancel()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "Cancel");
			Detach();
		}

		/// <summary>
		/// A transaction disposed while still pending on an open connector is rolled back.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && IsValid && _connector.IsOpened)
				Rollback();
			base.Dispose(disposing);
		}

		/// <summary>
		/// The transaction ends even when the statement fails, since the server no longer keeps
		/// it open in a usable state.
		/// </summary>
		private void End(string statement)
		{
			if (!IsValid)
				throw new InvalidOperationException(SqlStrings.TransactionIsNullConnection);
			OscarConnector connector = _connector;
			try
			{
				using (OscarCommand cmd = new OscarCommand(statement, connector))
				{
					cmd.ExecuteBlind();
				}
			}
			finally
			{
				Detach();
			}
		}

		private void Detach()
		{
			if (_connector != null && ReferenceEquals(_connector.Transaction, this))
				_connector.Transaction = null;
			_connector = null;
			_connection = null;
		}

		private static string GetIsolationLevelText(IsolationLevel level)
		{
			switch (level)
			{
				case IsolationLevel.ReadCommitted:
					return "READ COMMITTED";
				case IsolationLevel.ReadUncommitted:
					return "READ UNCOMMITTED";
				case IsolationLevel.RepeatableRead:
					return "REPEATABLE READ";
				case IsolationLevel.Serializable:
					return "SERIALIZABLE";
			}
			throw new ArgumentException(SqlStrings.ErrorInvalidIsolationLevel, nameof(level));
		}

		#endregion
	}
}
