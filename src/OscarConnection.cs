using System.Data.Common;
using System.Transactions;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Represents an open connection to an Oscar database. The physical connection is an
	/// <see cref="OscarConnector"/> taken from, and given back to, <see cref="OscarConnectorPool"/>.
	/// </summary>
	public sealed class OscarConnection : DbConnection
	{
		#region Fields

		private static readonly string CLASSNAME = "OscarConnection";

		private string _connectionString = string.Empty;

		private OscarPromotableSinglePhaseNotification _promotable;

		private Transaction _enlistedTransaction;

		#endregion

		#region Constructors

		public OscarConnection()
		{
			ConnectionSettings = new OscarConnectionStringBuilder(_connectionString);
		}

		public OscarConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised for each notice the server sends while this connection is open.
		/// </summary>
		public event NoticeEventHandler Notice;

		/// <summary>
		/// Raised for each notification (NOTIFY) the server delivers to this connection.
		/// </summary>
		public event NotificationEventHandler Notification;

		#endregion

		#region Properties

		/// <summary>
		/// Setting the string parses it at once, so a bad keyword or value throws here.
		/// </summary>
		public override string ConnectionString
		{
			get { return _connectionString; }
			set
			{
				if (InnerConnector != null)
					throw new InvalidOperationException("The connection string cannot be changed while the connection is open.");
				ConnectionSettings = new OscarConnectionStringBuilder(value ?? string.Empty);
				_connectionString = value ?? string.Empty;
			}
		}

		internal OscarConnectionStringBuilder ConnectionSettings { get; private set; }

		internal OscarConnector InnerConnector { get; private set; }

		public override string Database => InnerConnector?.Database ?? ConnectionSettings.Database;

		public override string DataSource => ConnectionSettings.Host;

		public override int ConnectionTimeout => ConnectionSettings.Timeout;

		public override string ServerVersion => InnerConnector?.ServerVersion;

		public override ConnectionState State => InnerConnector?.State ?? ConnectionState.Closed;

		internal bool IsOpen => InnerConnector?.IsOpened ?? false;

		internal bool Pooled => ConnectionSettings.Pooling;

		internal int MinPoolSize => ConnectionSettings.MinPoolSize;

		internal int MaxPoolSize => ConnectionSettings.MaxPoolSize;

		internal bool ThreadSyncRead => ConnectionSettings.ThreadSyncRead;

		/// <summary>
		/// The last LSN this connection sent to the server for read-after-write.
		/// </summary>
		internal long TransactionLsn { get; set; }

		/// <summary>
		/// Set when the server answers that the statement must run on the master node.
		/// </summary>
		internal bool WaitingToMaster { get; set; }

		/// <summary>
		/// Present while the connection is open with DiagnosisEnabled=true.
		/// </summary>
		internal OscarBenchmarkWatch BenchmarkWatch { get; private set; }

		protected override DbProviderFactory DbProviderFactory => OscarFactory.Instance;

		#endregion

		#region Open / Close

		public override void Open()
		{
			OscarEventLog.InitialLogConfiguration(ConnectionSettings);
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "Open");
			if (InnerConnector != null)
				throw new InvalidOperationException("The connection is already open.");
			if (string.IsNullOrWhiteSpace(ConnectionSettings.Host))
				throw new ArgumentException("The connection string names no host.");

			BenchmarkWatch = ConnectionSettings.DiagnosisEnabled ? new OscarBenchmarkWatch() : null;
			InnerConnector = OscarConnectorPool.ConnectorPoolMgr.RequestConnector(this);
			InnerConnector.SetConnectionValue(this);
			InnerConnector.Notice += OnNotice;
			InnerConnector.Notification += OnNotification;

			if (ConnectionSettings.SyncNotification)
				InnerConnector.AddNotificationThread();
			if (ConnectionSettings.Enlist && Transaction.Current != null)
				EnlistTransaction(Transaction.Current);
			OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
		}

		/// <summary>
		/// Gives the physical connection back to the pool.
		/// </summary>
		public override void Close()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "Close");
			OscarConnector connector = InnerConnector;
			if (connector == null)
				return;
			if (ConnectionSettings.SyncNotification)
				connector.RemoveNotificationThread();
			connector.Notice -= OnNotice;
			connector.Notification -= OnNotification;
			_promotable = null;
			InnerConnector = null;
			// Closed inside a System.Transactions transaction, the physical connection is kept until
			// the transaction ends, so its outcome still reaches the server.
			Transaction enlisted = _enlistedTransaction;
			_enlistedTransaction = null;
			if (enlisted != null && enlisted.TransactionInformation.Status == TransactionStatus.Active)
				enlisted.TransactionCompleted += (sender, e) => OscarConnectorPool.ConnectorPoolMgr.ReleaseConnector(this, connector);
			else
				OscarConnectorPool.ConnectorPoolMgr.ReleaseConnector(this, connector);
			OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException("Changing the database of an open connection is not supported.");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		#endregion

		#region Transactions

		public new OscarTransaction BeginTransaction()
		{
			return BeginTransaction(IsolationLevel.ReadCommitted);
		}

		public new OscarTransaction BeginTransaction(IsolationLevel level)
		{
			CheckOpen();
			return new OscarTransaction(this, level);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return BeginTransaction(isolationLevel);
		}

		/// <summary>
		/// Runs the connection's statements in the given System.Transactions transaction.
		/// </summary>
		public override void EnlistTransaction(Transaction transaction)
		{
			CheckOpen();
			if (transaction == null)
				return;
			_promotable = new OscarPromotableSinglePhaseNotification(this);
			_promotable.Enlist(transaction);
			// A clone, because the scope disposes its own object when it ends.
			_enlistedTransaction = transaction.Clone();
		}

		#endregion

		#region Commands

		public new OscarCommand CreateCommand()
		{
			return new OscarCommand(string.Empty, this);
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		#endregion

		#region Helpers

		private void CheckOpen()
		{
			if (InnerConnector == null)
				throw new InvalidOperationException("The connection is not open.");
		}

		private void OnNotice(object sender, OscarNoticeEventArgs e)
		{
			Notice?.Invoke(this, e);
		}

		private void OnNotification(object sender, OscarNotificationEventArgs e)
		{
			Notification?.Invoke(this, e);
		}

		#endregion
	}
}
