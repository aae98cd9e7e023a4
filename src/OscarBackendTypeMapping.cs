using System.Collections.Generic;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Backend types by OID. An OID with no entry reads as null, so callers fall back to text.
	/// </summary>
	internal class OscarBackendTypeMapping
	{
		private readonly Dictionary<int, OscarBackendTypeInfo> _byOid = new Dictionary<int, OscarBackendTypeInfo>();

		public OscarBackendTypeInfo this[int typeOid]
		{
			get
			{
				_byOid.TryGetValue(typeOid, out OscarBackendTypeInfo info);
				return info;
			}
		}

		public void Add(OscarBackendTypeInfo info)
		{
			_byOid[info.Oid] = info;
		}

		public OscarBackendTypeMapping Clone()
		{
			var clone = new OscarBackendTypeMapping();
			foreach (var info in _byOid.Values)
				clone.Add(info);
			return clone;
		}
	}
}
