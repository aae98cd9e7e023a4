using System.Data.Common;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Fills a DataSet or DataTable from an Oscar database and writes changed rows back through
	/// its insert, update and delete commands (which an <see cref="OscarCommandBuilder"/> can
	/// derive from the select command).
	/// </summary>
	public sealed class OscarDataAdapter : DbDataAdapter
	{
		#region Fields

		private static readonly string CLASSNAME = "OscarDataAdapter";

		#endregion

		#region Events

		/// <summary>
		/// Raised before each row's command runs during Update; the command builder listens here.
		/// </summary>
		public event EventHandler<RowUpdatingEventArgs> RowUpdating;

		/// <summary>
		/// Raised after each row's command has run during Update.
		/// </summary>
		public event EventHandler<RowUpdatedEventArgs> RowUpdated;

		#endregion

		#region Constructors

		public OscarDataAdapter()
		{
		}

		public OscarDataAdapter(OscarCommand selectCommand)
		{
			SelectCommand = selectCommand;
		}

		public OscarDataAdapter(string selectCommandText, OscarConnection selectConnection)
			: this(new OscarCommand(selectCommandText, selectConnection))
		{
		}

		/// <summary>
		/// The adapter owns a connection of its own, opened and closed by Fill and Update.
		/// </summary>
		public OscarDataAdapter(string selectCommandText, string selectConnectionString)
			: this(selectCommandText, new OscarConnection(selectConnectionString))
		{
		}

		#endregion

		#region Commands

		public new OscarCommand SelectCommand
		{
			get { return (OscarCommand)base.SelectCommand; }
			set { base.SelectCommand = value; }
		}

		public new OscarCommand InsertCommand
		{
			get { return (OscarCommand)base.InsertCommand; }
			set { base.InsertCommand = value; }
		}

		public new OscarCommand UpdateCommand
		{
			get { return (OscarCommand)base.UpdateCommand; }
			set { base.UpdateCommand = value; }
		}

		public new OscarCommand DeleteCommand
		{
			get { return (OscarCommand)base.DeleteCommand; }
			set { base.DeleteCommand = value; }
		}

		#endregion

		#region Row update events

		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "OnRowUpdating", value.StatementType);
			RowUpdating?.Invoke(this, value);
		}

		protected override void OnRowUpdated(RowUpdatedEventArgs value)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "OnRowUpdated", value.StatementType);
			RowUpdated?.Invoke(this, value);
		}

		#endregion
	}
}
