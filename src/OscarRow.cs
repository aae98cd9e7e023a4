namespace System.Data.OscarClient
{
	/// <summary>
	/// One row of a result set, with its values by column index.
	/// </summary>
	internal abstract class OscarRow : IServerResponseObject, IDisposable
	{
		public abstract ResultsetData this[int index] { get; }

		public abstract int NumFields { get; }

		public abstract bool IsDBNull(int index);

		public abstract long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length);

		public abstract long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length);

		public abstract void Dispose();
	}
}
