/*
 * Wraps a StringRowReader and serves its decoded Values array by column index. The null test and
 * the byte and char reads all go through the range-checked indexer.
 */
namespace System.Data.OscarClient
{
	/// <summary>
	/// A row as its reader decoded it from the stream.
	/// </summary>
	internal sealed class ForwardsOnlyRow : OscarRow
	{
		private StringRowReader _reader;

		public ForwardsOnlyRow(StringRowReader reader)
		{
			_reader = reader;
		}

		public override ResultsetData this[int index]
		{
			get
			{
				// Valid indexes run from 0 to NumFields - 1, the length of the Values array.
				if (index < 0 || index >= NumFields)
					throw new IndexOutOfRangeException("this[] index value");
				return _reader.Values[index];
			}
		}

		public override int NumFields => _reader.Values.Length;

		public override bool IsDBNull(int index)
		{
			return this[index].IsDbNull;
		}

		public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			return this[i].GetBytes(fieldOffset, buffer, bufferoffset, length);
		}

		public override long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			return this[i].GetChars(fieldoffset, buffer, bufferoffset, length);
		}

		public override void Dispose()
		{
			// The row stops referring to its reader, so the decoded values are no longer reachable
			// through it.
			_reader = null;
		}
	}
}
