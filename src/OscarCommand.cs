using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OscarClient
{
	/// <summary>
	/// A SQL statement to run against an Oscar database. Statements with parameters are sent as
	/// "PREPARE A&lt;n&gt; AS ..." with their values bound, and later runs of the same SQL on the
	/// same physical connection name the prepared plan instead.
	/// </summary>
	public sealed class OscarCommand : DbCommand, IOscarDbCommand
	{
		#region Fields

		private static readonly string CLASSNAME = "OscarCommand";

		private OscarConnection _connection;
		private readonly OscarConnector _connector;
		private string _commandText;
		private int? _commandTimeout;
		private readonly OscarSqlParser _parser = new OscarSqlParser();

		#endregion

		#region Constructors

		public OscarCommand()
			: this(string.Empty, (OscarConnection)null)
		{
		}

		public OscarCommand(string cmdText)
			: this(cmdText, (OscarConnection)null)
		{
		}

		public OscarCommand(string cmdText, OscarConnection connection)
		{
			_commandText = cmdText ?? string.Empty;
			_connection = connection;
			Parameters = new OscarParameterCollection(this);
		}

		public OscarCommand(string cmdText, OscarConnection connection, OscarTransaction transaction)
			: this(cmdText, connection)
		{
			Transaction = transaction;
		}

		/// <summary>
		/// Commands the provider runs itself, straight on a physical connection.
		/// </summary>
		internal OscarCommand(string cmdText, OscarConnector connector)
			: this(cmdText, (OscarConnection)null)
		{
			_connector = connector;
		}

		#endregion

		#region DbCommand properties

		public override string CommandText
		{
			get { return _commandText; }
			set { _commandText = value ?? string.Empty; }
		}

		/// <summary>
		/// Seconds a statement may run before it is cancelled; 0 waits without limit. Defaults to
		/// the connection string's CommandTimeout.
		/// </summary>
		public override int CommandTimeout
		{
			get { return _commandTimeout ?? (_connection?.ConnectionSettings.CommandTimeout ?? _connector?.CommandTimeout ?? 0); }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException(nameof(value), "CommandTimeout cannot be negative.");
				_commandTimeout = value;
			}
		}

		public override CommandType CommandType { get; set; } = CommandType.Text;

		public new OscarConnection Connection
		{
			get { return _connection; }
			set { _connection = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return _connection; }
			set { _connection = (OscarConnection)value; }
		}

		public new OscarParameterCollection Parameters { get; }

		protected override DbParameterCollection DbParameterCollection => Parameters;

		public new OscarTransaction Transaction { get; set; }

		protected override DbTransaction DbTransaction
		{
			get { return Transaction; }
			set { Transaction = (OscarTransaction)value; }
		}

		public override bool DesignTimeVisible { get; set; } = true;

		public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;

		/// <summary>
		/// With a value above 0, each parameter holds an array of that many values and the
		/// statement runs once for each row of values.
		/// </summary>
		public int ArrayBindCount { get; set; }

		#endregion

		#region Internal state

		internal OscarConnector InnerConnector => _connector ?? _connection?.InnerConnector;

		internal int FetchSize => InnerConnector.FetchSize;

		internal OscarBenchmarkWatch BenchmarkWatch => InnerConnector?.OuterConnection?.BenchmarkWatch;

		/// <summary>
		/// The parameter description the server sent when it prepared the statement.
		/// </summary>
		internal OscarParamInfoList ParamInfoList { get; set; }

		internal object[] BindValues { get; private set; }

		internal int[] BindTypes { get; private set; }

		internal bool IsParametersCleaned { get; set; }

		/// <summary>
		/// The plan a "PREPARE A&lt;n&gt; AS" text or a bare plan name names.
		/// </summary>
		internal string QueryPlanName
		{
			get
			{
				Match match = Regex.Match(_commandText, @"^\s*(?:PREPARE\s+)?(A\d+)\b", RegexOptions.IgnoreCase);
				return match.Success ? match.Groups[1].Value : null;
			}
		}

		/// <summary>
		/// The plan this command last ran under.
		/// </summary>
		internal string PlanName { get; set; }

		/// <summary>
		/// A command whose text is the name of the cursor the server last returned reads that
		/// cursor.
		/// </summary>
		internal bool IsCursor
		{
			get
			{
				string cursorName = InnerConnector?.CursorName;
				return !string.IsNullOrEmpty(cursorName) && string.Equals(_commandText.Trim().Trim('"'), cursorName, StringComparison.OrdinalIgnoreCase);
			}
		}

		internal bool DbCommandDisposed { get; private set; }

		internal bool DbReaderNotDisposed { get; set; }

		OscarConnector IOscarDbCommand.InnerConnector => InnerConnector;

		OscarBenchmarkWatch IOscarDbCommand.BenchmarkWatch => BenchmarkWatch;

		bool IOscarDbCommand.IsCursor => IsCursor;

		string IOscarDbCommand.PlanName { set { PlanName = value; } }

		bool IOscarDbCommand.DbCommandDisposed => DbCommandDisposed;

		bool IOscarDbCommand.DbReaderNotDisposed { set { DbReaderNotDisposed = value; } }

		void IOscarDbCommand.DisposeQueryPlan() => DisposeQueryPlan();

		#endregion

		#region Execution

		public override int ExecuteNonQuery()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "ExecuteNonQuery");
			using (CachingDataReader reader = GetCachingDataReader(CommandBehavior.Default))
			{
				return reader.RecordsAffected;
			}
		}

		public override object ExecuteScalar()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "ExecuteScalar");
			using (OscarDataReader reader = ExecuteReader(CommandBehavior.SingleRow))
			{
				return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
			}
		}

		public new OscarDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);
		}

		/// <summary>
		/// A single select is read in batches of FetchSize rows (through a server cursor under
		/// protocol V1); anything else is read whole.
		/// </summary>
		public new OscarDataReader ExecuteReader(CommandBehavior behavior)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "ExecuteReader");
			CheckConnection();
			_parser.ParseSql(_commandText);
			OscarDataReader reader;
			if (FetchSize > 0 && (IsCursor || (_parser.IsSelectStatement && !_parser.IsMultiStatement)))
			{
				InnerConnector.Mediator.CommandTimeout = CommandTimeout;
				using (InnerConnector.BlockNotificationThread())
				{
					var fetchReader = new ForwardsFetchDataReader(this, behavior);
					fetchReader.Open();
					reader = fetchReader;
				}
			}
			else
			{
				reader = GetCachingDataReader(behavior);
			}
			InnerConnector.CurrentDataReader = reader;
			return reader;
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteReader(behavior);
		}

		/// <summary>
		/// Runs the statement and drops its results; server errors still throw.
		/// </summary>
		internal void ExecuteBlind()
		{
			GetCachingDataReader(CommandBehavior.Default).Dispose();
		}

		internal CachingDataReader GetCachingDataReader(CommandBehavior behavior)
		{
			CheckConnection();
			string commandText = GetCursorCommand();
			if (InnerConnector.ProtocolVersion > ProtocolVersion.PROTOCOL_V1)
				GetParamInfoListV2(this);
			return Execute(behavior, commandText, BindValues, BindTypes, 0, null, ArrayBindCount);
		}

		internal CachingDataReader GetCachingDataReader(CommandBehavior behavior, object[] binds, int[] bindTypes, byte[] queryId)
		{
			return Execute(behavior, _commandText, binds, bindTypes, FetchSize, queryId, 0);
		}

		private CachingDataReader Execute(CommandBehavior behavior, string commandText, object[] binds, int[] bindTypes, int fetchSize, byte[] queryId, int arrayBindCount)
		{
			OscarConnector connector = InnerConnector;
			lock (connector)
			{
				using (connector.BlockNotificationThread())
				{
					// The provider's own commands run under the timeout of the command that
					// started them.
					if (_connector == null)
						connector.Mediator.CommandTimeout = CommandTimeout;
					if (connector.WaitSyncRead && connector.OuterConnection != null)
						SyncLsn.SetQueryLsn(connector.OuterConnection);
					var reader = new CachingDataReader(this, behavior, connector.QueryEnumV2(commandText, binds, bindTypes, fetchSize, queryId, arrayBindCount));
					// A prepared statement that returned no rows is kept too, so the next run
					// names its plan.
					if (PlanName != null && !commandText.Equals(PlanName, StringComparison.OrdinalIgnoreCase))
						connector.QueryPlanAdd(_parser.ParsedCommandText, PlanName, reader.CurrentRowDescription);
					return reader;
				}
			}
		}

		/// <summary>
		/// The text to send: as written without parameters, else "PREPARE A&lt;n&gt; AS" the SQL with
		/// '?' markers, or only the plan name once this connection has prepared that SQL. Under
		/// protocol V1 the SQL with '?' markers goes into a cursor.
		/// </summary>
		internal string GetCursorCommand()
		{
			_parser.ParseSql(_commandText);
			if (Parameters.Count == 0 || _parser.ParamCount == 0)
			{
				PlanName = null;
				return _commandText;
			}
			if (InnerConnector.ProtocolVersion == ProtocolVersion.PROTOCOL_V1)
				return _parser.ParsedCommandText;
			_parser.BindParameterTypesIntoSql(Parameters);
			string parsedSql = _parser.ParsedCommandText;
			string planName = InnerConnector.GetPlanName(parsedSql);
			PlanName = planName;
			return InnerConnector.QueryPlanTryGetSql(planName, out _) ? planName : "PREPARE " + planName + " AS " + parsedSql;
		}

		/// <summary>
		/// Encodes the parameter values in marker order into BindValues and BindTypes; with
		/// ArrayBindCount, row after row.
		/// </summary>
		internal void GetParamInfoListV2(OscarCommand command)
		{
			Parameters.M_binds.Clear();
			Parameters.M_bindTypes.Clear();
			List<OscarParameter> ordered = OrderedParameters();
			int rows = ArrayBindCount > 0 ? ArrayBindCount : 1;
			for (int row = 0; row < rows; row++)
			{
				foreach (OscarParameter parameter in ordered)
				{
					if (ArrayBindCount > 0)
						Parameters.SaveParamInfo(new OscarParameter(parameter.ParameterName, parameter.OscarDbType) { Value = ((Array)parameter.Value).GetValue(row) });
					else
						Parameters.SaveParamInfo(parameter);
				}
			}
			BindValues = Parameters.M_binds.ToArray();
			BindTypes = Parameters.M_bindTypes.ToArray();
		}

		/// <summary>
		/// The values for "OPEN cursor USING ..." as SQL literals, in marker order.
		/// </summary>
		internal string CreateExecParamString()
		{
			_parser.ParseSql(_commandText);
			if (_parser.ParamCount == 0)
				return string.Empty;
			return string.Join(",", OrderedParameters().Select(p => ToLiteral(p.Value)));
		}

		private List<OscarParameter> OrderedParameters()
		{
			var ordered = new List<OscarParameter>();
			int position = 0;
			for (int i = 0; i < _parser.ParamCount; i++)
			{
				string name = _parser.GetParamName(i);
				int index = string.IsNullOrEmpty(name) ? position++ : Parameters.IndexOf(name);
				if (index < 0 || index >= Parameters.Count)
					throw new OscarException("No value was given for parameter '" + (string.IsNullOrEmpty(name) ? "?" : name) + "'.");
				ordered.Add(Parameters[index]);
			}
			return ordered;
		}

		private static string ToLiteral(object value)
		{
			switch (value)
			{
				case null:
				case DBNull _: return "NULL";
				case bool b: return b ? "TRUE" : "FALSE";
				case DateTime dt: return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'";
				case string s: return "'" + s.Replace("'", "''") + "'";
				case IFormattable f when !(value is Enum): return f.ToString(null, CultureInfo.InvariantCulture);
				default: return "'" + value.ToString().Replace("'", "''") + "'";
			}
		}

		public new OscarParameter CreateParameter()
		{
			return new OscarParameter();
		}

		protected override DbParameter CreateDbParameter()
		{
			return CreateParameter();
		}

		/// <summary>
		/// Nothing to do ahead: a statement with parameters is prepared on the server by its first
		/// run, and later runs name the plan.
		/// </summary>
		public override void Prepare()
		{
		}

		/// <summary>
		/// Asks the server, over a second connection, to cancel the statement running on this
		/// command's connection.
		/// </summary>
		public override void Cancel()
		{
			InnerConnector?.CancelRequest();
		}

		/// <summary>
		/// Forgets the plan this command prepared, so the next run prepares it again.
		/// </summary>
		internal void DisposeQueryPlan()
		{
			if (PlanName != null)
				InnerConnector?.QueryPlanTryRemove(PlanName);
		}

		private void CheckConnection()
		{
			if (InnerConnector == null || !InnerConnector.IsOpened)
				throw new InvalidOperationException("The command needs an open connection.");
			if (string.IsNullOrWhiteSpace(_commandText))
				throw new InvalidOperationException("The command text is empty.");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !DbCommandDisposed)
			{
				DbCommandDisposed = true;
				// A reader still open releases the plan when it closes.
				if (!DbReaderNotDisposed)
					DisposeQueryPlan();
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
