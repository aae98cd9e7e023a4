using System.Collections.Generic;
using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// The columns of a result set as the RowDescription message lists them: an Int16 count, then
	/// per column its name, alias, catalog, schema and table, type OID, type size and modifier.
	/// </summary>
	internal sealed class OscarRowDescription : IServerResponseObject
	{
		/// <summary>
		/// One column of the result set.
		/// </summary>
		internal sealed class FieldData
		{
			public string Name { get; internal set; }

			public string AliasName { get; internal set; }

			public string CatalogName { get; internal set; }

			public string SchemaName { get; internal set; }

			public string TableName { get; internal set; }

			public long TypeOID { get; internal set; }

			public short TypeSize { get; internal set; }

			public int TypeModifier { get; internal set; }

			public OscarBackendTypeInfo TypeInfo { get; internal set; }
		}

		private readonly List<FieldData> _fields = new List<FieldData>();

		public OscarRowDescription(Stream stream, OscarConnector connector, OscarBackendTypeMapping typeMapping, Encodings encodings)
		{
			int count = OscarUtil.ReadInt16(stream);
			for (int i = 0; i < count; i++)
			{
				var field = new FieldData
				{
					Name = OscarUtil.ReadString(stream, encodings),
					AliasName = OscarUtil.ReadString(stream, encodings),
					CatalogName = OscarUtil.ReadString(stream, encodings),
					SchemaName = OscarUtil.ReadString(stream, encodings),
					TableName = OscarUtil.ReadString(stream, encodings),
					TypeOID = OscarUtil.ReadInt32(stream),
					TypeSize = OscarUtil.ReadInt16(stream),
					TypeModifier = OscarUtil.ReadInt32(stream)
				};
				field.TypeInfo = typeMapping[(int)field.TypeOID];
				_fields.Add(field);
			}
		}

		public FieldData this[int index] => _fields[index];

		public int NumFields => _fields.Count;

		/// <summary>
		/// The alias is matched first, exactly and then ignoring case; -1 when no column has the
		/// name.
		/// </summary>
		public int FieldIndex(string fieldName)
		{
			int index = _fields.FindIndex(f => f.AliasName == fieldName);
			if (index == -1)
				index = _fields.FindIndex(f => string.Equals(f.AliasName, fieldName, StringComparison.OrdinalIgnoreCase));
			return index;
		}
	}
}
