/*
 * Keeps one fixed table of the backend types the provider recognizes. Each entry pairs a wire OID
 * and a backend name with the provider's OscarDbType, a DbType and the CLR type that values arrive
 * as. FindByName searches that table one entry at a time by exact, case-sensitive name.
 * CreateAndLoadInitialTypesMapping copies every entry into a new OscarBackendTypeMapping, so each
 * call gives a separate mapping filled from the same static array.
 */
namespace System.Data.OscarClient
{
	/// <summary>
	/// The backend types the provider knows, by the OIDs row descriptions and parameter
	/// descriptions carry.
	/// </summary>
	internal static class OscarTypesHelper
	{
		/// <summary>
		/// Some OscarDbType values belong to more than one OID: bit and varbit both map to Bit, and
		/// text and bfile both map to Text. So the OID or the name identifies an entry, not the
		/// OscarDbType. All 27 names are distinct, so the first match Array.Find returns in
		/// FindByName is also the only match.
		/// </summary>
		private static readonly OscarBackendTypeInfo[] InitialTypes = new[]
		{
			new OscarBackendTypeInfo(16, "bool", OscarDbType.Boolean, DbType.Boolean, typeof(bool)),
			new OscarBackendTypeInfo(17, "bytea", OscarDbType.Bytea, DbType.Binary, typeof(byte[])),
			new OscarBackendTypeInfo(20, "int8", OscarDbType.BigInt, DbType.Int64, typeof(long)),
			new OscarBackendTypeInfo(21, "int2", OscarDbType.SmallInt, DbType.Int16, typeof(short)),
			new OscarBackendTypeInfo(23, "int4", OscarDbType.Integer, DbType.Int32, typeof(int)),
			new OscarBackendTypeInfo(25, "text", OscarDbType.Text, DbType.String, typeof(string)),
			new OscarBackendTypeInfo(700, "float4", OscarDbType.Real, DbType.Single, typeof(float)),
			new OscarBackendTypeInfo(701, "float8", OscarDbType.Double, DbType.Double, typeof(double)),
			new OscarBackendTypeInfo(1042, "bpchar", OscarDbType.Char, DbType.StringFixedLength, typeof(string)),
			new OscarBackendTypeInfo(1043, "varchar", OscarDbType.VarChar, DbType.String, typeof(string)),
			new OscarBackendTypeInfo(1082, "date", OscarDbType.Date, DbType.Date, typeof(DateTime)),
			new OscarBackendTypeInfo(1083, "time", OscarDbType.Time, DbType.Time, typeof(TimeSpan)),
			new OscarBackendTypeInfo(1114, "timestamp", OscarDbType.TimeStamp, DbType.DateTime, typeof(DateTime)),
			new OscarBackendTypeInfo(1184, "timestamptz", OscarDbType.TimestampTZ, DbType.DateTimeOffset, typeof(DateTimeOffset)),
			new OscarBackendTypeInfo(1186, "interval", OscarDbType.Interval, DbType.Object, typeof(OscarInterval)),
			new OscarBackendTypeInfo(1266, "timetz", OscarDbType.TimeTZ, DbType.DateTimeOffset, typeof(DateTimeOffset)),
			new OscarBackendTypeInfo(1560, "bit", OscarDbType.Bit, DbType.String, typeof(string)),
			new OscarBackendTypeInfo(1562, "varbit", OscarDbType.Bit, DbType.String, typeof(string)),
			new OscarBackendTypeInfo(1700, "numeric", OscarDbType.Numeric, DbType.Decimal, typeof(decimal)),
			new OscarBackendTypeInfo(2000, "tinyint", OscarDbType.TinyInt, DbType.Int32, typeof(int)),
			new OscarBackendTypeInfo(2001, "binary", OscarDbType.Binary, DbType.Binary, typeof(byte[])),
			new OscarBackendTypeInfo(2002, "varbinary", OscarDbType.VarBinary, DbType.Binary, typeof(byte[])),
			new OscarBackendTypeInfo(2003, "clob", OscarDbType.Clob, DbType.String, typeof(string)),
			new OscarBackendTypeInfo(2004, "blob", OscarDbType.Blob, DbType.Binary, typeof(byte[])),
			new OscarBackendTypeInfo(2005, "bfile", OscarDbType.Text, DbType.String, typeof(string)),
			new OscarBackendTypeInfo(2006, "intervalytm", OscarDbType.Intervalytm, DbType.Object, typeof(OscarInterval)),
			new OscarBackendTypeInfo(2007, "intervaldts", OscarDbType.Intervaldts, DbType.Object, typeof(OscarInterval)),
		};

		/// <summary>
		/// The known type with this backend name (as a schema table's ProviderType), or null.
		/// </summary>
		public static OscarBackendTypeInfo FindByName(string name) => Array.Find(InitialTypes, t => t.Name == name);

		/// <summary>
		/// Returns a new mapping on each call, filled with the entries of InitialTypes in table
		/// order. Any OID not in the table is absent from the returned mapping.
		/// </summary>
		public static OscarBackendTypeMapping CreateAndLoadInitialTypesMapping(OscarConnector connector)
		{
			var mapping = new OscarBackendTypeMapping();
			foreach (var info in InitialTypes)
				mapping.Add(info);
			return mapping;
		}
	}
}
