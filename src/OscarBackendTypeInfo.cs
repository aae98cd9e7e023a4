namespace System.Data.OscarClient
{
	/// <summary>
	/// One backend type: its OID and name as the server reports them, and the provider and CLR
	/// types its values are read as.
	/// </summary>
	internal class OscarBackendTypeInfo
	{
		public OscarBackendTypeInfo(int oid, string name, OscarDbType oscarDbType, DbType dbType, Type type)
		{
			Oid = oid;
			Name = name;
			OscarDbType = oscarDbType;
			DbType = dbType;
			Type = type;
		}

		public int Oid { get; }

		public string Name { get; }

		public OscarDbType OscarDbType { get; }

		public DbType DbType { get; }

		public Type Type { get; }
	}
}
