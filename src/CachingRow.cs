using System;
using System.Collections.Generic;

namespace System.Data.OscarClient
{
	/// <summary>
	/// This class wraps the row delivery object used for selects and caches all the returned
	/// values so that they can be accessed in a random access fashion.  The underlying
	/// object only caches the current value.  If your query returns a large number of columns
	/// and you only access the first few you may want to avoid using this class.
	/// </summary>
	internal sealed class CachingRow : OscarRow
	{
		private readonly ForwardsOnlyRow _inner;
		private readonly List<ResultsetData> _data = new List<ResultsetData>();

		public CachingRow(ForwardsOnlyRow fo)
		{
			_inner = fo;
		}

		public override ResultsetData this[Int32 index]
		{
			get
			{
				// Checked first so the fill loop never reads past the last field.
				if (index < 0 || index >= NumFields)
					throw new IndexOutOfRangeException("this[] index value");

				// The inner row only reads forward, so every column up to index is pulled in order
				// and kept. Asking for column 3 first reads columns 0 to 3, and a later read of
				// column 1 comes from the cache.
				while (_data.Count <= index)
				{
					_data.Add(_inner[_data.Count]);
				}

				return _data[index];
			}
		}

		public override Int32 NumFields
		{
			get
			{
				return _inner.NumFields;
			}
		}

		public override Boolean IsDBNull(Int32 index)
		{
			return this[index].IsDbNull;
		}

		public override Int64 GetBytes(Int32 i, Int64 fieldOffset,
																	 Byte[] buffer, Int32 bufferoffset, Int32 length)
		{
			return this[i].GetBytes(fieldOffset, buffer, bufferoffset, length);
		}

		public override Int64 GetChars(Int32 i, Int64 fieldoffset, Char[] buffer,
		                               Int32 bufferoffset, Int32 length)
		{
			return this[i].GetChars(fieldoffset, buffer, bufferoffset, length);
		}

		public override void Dispose()
		{
			// Only the inner row is released; the cached values stay in the list.
			_inner.Dispose();
		}
	}
}
