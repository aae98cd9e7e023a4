/*
 * Drains every server response in the constructor into cached rows grouped by result set, so the
 * stream is not needed after construction. Descriptions and row lists sit in parallel lists
 * indexed by _resultIndex. Read and NextResult only move that index and _rowIndex, and the value
 * getters index the cached rows. Close releases the rows, closes the base reader and the
 * connection, and raises the closed event even if a step throws.
 */
using System.Collections.Generic;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Reads a whole reply at once and keeps its rows, so that the stream is free again as soon as
	/// the reader exists. Each RowDescription starts a result set.
	/// </summary>
	internal sealed class CachingDataReader : OscarDataReader
	{
		private readonly List<OscarRowDescription> _descriptions = new List<OscarRowDescription>();
		/// <summary>
		/// Entry i holds the rows that _descriptions[i] describes; both lists are appended together
		/// so they stay the same length.
		/// </summary>
		private readonly List<List<CachingRow>> _resultSets = new List<List<CachingRow>>();
		private int _resultIndex;
		/// <summary>
		/// -1 means before the first row of the current result set.
		/// </summary>
		private int _rowIndex = -1;
		/// <summary>
		/// Stays null until a completed reply carries a count; RecordsAffected turns null into -1.
		/// </summary>
		private int? _recordsAffected;
		private long? _lastInsertedOid;
		private OscarRowDescription _currentRowDescription;

		internal CachingDataReader(OscarCommand command, CommandBehavior behavior, IEnumerable<IServerResponseObject> responses)
			: base(command, behavior)
		{
			// Null until a set is opened, which is how rows arriving before any description are
			// detected.
			List<CachingRow> rows = null;
			foreach (IServerResponseObject response in responses)
			{
				switch (response)
				{
					case OscarRowDescription description:
						_descriptions.Add(description);
						_resultSets.Add(rows = new List<CachingRow>());
						break;
					case ForwardsOnlyRow row:
						if (rows == null)
						{
							// Rows of a plan whose description the connector cached come without one.
							_descriptions.Add(InnerConnector.LastRequest.RowDescription);
							_resultSets.Add(rows = new List<CachingRow>());
						}
						rows.Add(new CachingRow(row));
						break;
					case CompletedResponse completed:
						if (completed.RowsAffected.HasValue)
							_recordsAffected = (_recordsAffected ?? 0) + completed.RowsAffected.Value;
						if (completed.LastInsertedOID.HasValue)
							_lastInsertedOid = completed.LastInsertedOID;
						break;
					case OscarParamInfoList paramInfoList:
						command.ParamInfoList = paramInfoList;
						break;
				}
			}
			// With no result set at all the description is null and RowCount is 0.
			_currentRowDescription = _descriptions.Count > 0 ? _descriptions[0] : null;
		}

		internal override OscarRowDescription CurrentRowDescription
		{
			get { return _currentRowDescription; }
			set { _currentRowDescription = value; }
		}

		internal override long? LastInsertedOid => _lastInsertedOid;

		private List<CachingRow> CurrentRows => _resultIndex < _resultSets.Count ? _resultSets[_resultIndex] : null;

		/// <summary>
		/// Rows in the current result set.
		/// </summary>
		internal int RowCount => CurrentRows?.Count ?? 0;

		public override bool HasRows => RowCount > 0;

		public override int RecordsAffected => _recordsAffected ?? -1;

		public override bool Read()
		{
			// With 2 rows, calls move the index from -1 to 0 (true), to 1 (true), then to 2
			// (false), and it stays at 2, so later calls keep returning false.
			if (IsClosed || _rowIndex >= RowCount)
				return false;
			_rowIndex++;
			return _rowIndex < RowCount;
		}

		public override bool NextResult()
		{
			// On the last result set nothing changes; otherwise the row position, description and
			// cached schema all switch to the next set.
			if (_resultIndex + 1 >= _resultSets.Count)
				return false;
			_resultIndex++;
			_rowIndex = -1;
			_currentRowDescription = _descriptions[_resultIndex];
			CurrentResultsetSchema = null;
			return true;
		}

		internal override void CheckHaveRow()
		{
			if (IsClosed || _rowIndex < 0 || _rowIndex >= RowCount)
				throw new InvalidOperationException("No current row: call Read first.");
		}

		internal override ResultsetData GetValueInternal(int index)
		{
			CheckHaveRow();
			CheckIndex(index);
			ResultsetData data = CurrentRows[_rowIndex][index];
			// The value is tied to this reader before it is handed out.
			data.InnerDataReader = this;
			return data;
		}

		public override object GetValue(int ordinal)
		{
			return GetValueInternal(ordinal).Object;
		}

		public override bool IsDBNull(int ordinal)
		{
			return GetValueInternal(ordinal).IsDbNull;
		}

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			return GetValueInternal(ordinal).GetBytes(dataOffset, buffer, bufferOffset, length);
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			return GetValueInternal(ordinal).GetChars(dataOffset, buffer, bufferOffset, length);
		}

		/// <summary>
		/// Releases the kept rows; the reader reads as empty afterwards.
		/// </summary>
		internal void DisposeReader()
		{
			foreach (List<CachingRow> rows in _resultSets)
				rows.ForEach(row => row.Dispose());
			// Clearing makes CurrentRows null, so RowCount is 0 and Read returns false.
			_resultSets.Clear();
			_rowIndex = -1;
		}

		public override void Close()
		{
			if (IsClosed)
				return;
			try
			{
				DisposeReader();
				base.Close();
				CloseConnection();
			}
			finally
			{
				// Raised even when disposing or closing throws.
				SendClosedEvent();
			}
		}
	}
}
