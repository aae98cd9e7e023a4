using System.Data.Common;
using System.Globalization;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Derives the INSERT, UPDATE and DELETE commands of an <see cref="OscarDataAdapter"/> from
	/// the schema table of its select command (one base table with a key or unique column).
	/// Parameters are named ":p1", ":p2", ... as OscarSqlParser reads named markers.
	/// </summary>
	public sealed class OscarCommandBuilder : DbCommandBuilder
	{
		#region Fields

		private static readonly string CLASSNAME = "OscarCommandBuilder";

		#endregion

		#region Constructors

		public OscarCommandBuilder()
		{
			// Base names come as the catalog stores them, so they are quoted to keep their case.
			QuotePrefix = "\"";
			QuoteSuffix = "\"";
		}

		public OscarCommandBuilder(OscarDataAdapter adapter)
			: this()
		{
			DataAdapter = adapter;
		}

		#endregion

		#region Properties

		public new OscarDataAdapter DataAdapter
		{
			get { return (OscarDataAdapter)base.DataAdapter; }
			set { base.DataAdapter = value; }
		}

		#endregion

		#region Derived commands

		public new OscarCommand GetInsertCommand()
		{
			return (OscarCommand)base.GetInsertCommand();
		}

		public new OscarCommand GetUpdateCommand()
		{
			return (OscarCommand)base.GetUpdateCommand();
		}

		public new OscarCommand GetDeleteCommand()
		{
			return (OscarCommand)base.GetDeleteCommand();
		}

		#endregion

		#region DbCommandBuilder support

		/// <summary>
		/// Gives the parameter the DbType of its column's provider type (the schema row's
		/// ProviderType), so its value is bound in that type even when it is DBNull. The null-test
		/// parameters get Int32 from the base class afterwards.
		/// </summary>
		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "ApplyParameterInfo", parameter.ParameterName, statementType);
			OscarBackendTypeInfo typeInfo = row["ProviderType"] is string typeName ? OscarTypesHelper.FindByName(typeName) : null;
			if (typeInfo != null)
			{
				parameter.DbType = typeInfo.DbType;
			}
		}

		protected override string GetParameterName(int parameterOrdinal)
		{
			return ":p" + parameterOrdinal.ToString(CultureInfo.InvariantCulture);
		}

		protected override string GetParameterName(string parameterName)
		{
			return ":" + parameterName;
		}

		protected override string GetParameterPlaceholder(int parameterOrdinal)
		{
			return ":p" + parameterOrdinal.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Called with the adapter being attached, or with the current one when it is detached.
		/// </summary>
		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			OscarDataAdapter oscarAdapter = (OscarDataAdapter)adapter;
			if (adapter == base.DataAdapter)
			{
				oscarAdapter.RowUpdating -= RowUpdatingHandler;
			}
			else
			{
				oscarAdapter.RowUpdating += RowUpdatingHandler;
			}
		}

		private void RowUpdatingHandler(object sender, RowUpdatingEventArgs e)
		{
			base.RowUpdatingHandler(e);
		}

		#endregion
	}
}
