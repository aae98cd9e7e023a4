using System.Text;

namespace System.Data.OscarClient
{
	/// <summary>
	/// A CLOB or BLOB value, held as the locator the server sent (LobLocator's format). When the
	/// locator carries the whole value inline (",D=") it is read from there; otherwise each read
	/// calls the server's LOB functions through a Fastpath. Lengths and offsets count characters
	/// for a CLOB and bytes for a BLOB; offsets here start at 0 (the server's functions count
	/// from 1).
	/// </summary>
	public sealed class OscarLob : IDisposable
	{
		#region Fields

		private const string CLASSNAME = "OscarLob";

		/// <summary>
		/// Read size per function call when the locator names no chunk size.
		/// </summary>
		private const int DefaultChunkSize = 32768;

		private readonly Fastpath _fastpath;
		private readonly LobLocator _locator;

		/// <summary>
		/// Made by CREATETEMP or sent with ",t=1": Dispose frees it on the server.
		/// </summary>
		private readonly bool _isTemporary;
		private bool _freed;

		/// <summary>
		/// Whole CLOB text in the backend encoding, kept once a byte read asked for it.
		/// </summary>
		private byte[] _clobBytes;

		#endregion

		#region Constructors

		/// <summary>
		/// A new temporary LOB (CREATETEMP with cache as 1/0 and duration). It is registered in the
		/// connector's TempLobList, so it is freed after the next statement's ReadyForQuery, or
		/// earlier by Dispose.
		/// </summary>
		internal OscarLob(Fastpath fp, bool cache, int duration)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "OscarLob(temporary)");
			_fastpath = fp;
			_locator = ParseLocator(fp.GetLocator(OscarLOBMap.FUN_CREATETEMP, new FastpathArg(cache ? 1 : 0), new FastpathArg(duration)));
			_isTemporary = true;
			fp.Connector.TempLobList.Add(this);
		}

		/// <summary>
		/// A new empty LOB for the column (1-based index) of the table with the given OID
		/// (CREATE_WITH_TABLE_OID).
		/// </summary>
		internal OscarLob(Fastpath fp, long tableOid, int columnIndex)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "OscarLob(table)");
			_fastpath = fp;
			_locator = ParseLocator(fp.GetLocator(OscarLOBMap.FUN_CREATE_WITH_TABLE_OID, new FastpathArg(tableOid), new FastpathArg(columnIndex)));
		}

		/// <summary>
		/// The LOB a row value's locator names; nothing is sent.
		/// </summary>
		internal OscarLob(Fastpath fp, string locator)
		{
			_fastpath = fp;
			_locator = ParseLocator(locator);
			_isTemporary = _locator.IsTemp;
		}

		private static LobLocator ParseLocator(string locator)
		{
			LobLocator parsed = new LobLocator(locator);
			if (!parsed.Supported)
				throw new OscarException(SqlStrings.ErrorInvalidLocatorByteLength + " (" + (locator != null && locator.Length > 64 ? locator.Substring(0, 64) + "..." : locator) + ")");
			return parsed;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Length in characters (CLOB) or bytes (BLOB).
		/// </summary>
		public long DataLength
		{
			get
			{
				CheckFreed();
				if (_locator.IsOverall)
					return _locator.DataLength;
				return _fastpath.GetLong(OscarLOBMap.FUN_GETLENGTH, LocatorArg);
			}
		}

		private bool IsClob => _fastpath.LobType == OscarLobType.CLOB_FUNC;

		private int ChunkSize => _locator.ChunkSize > 0 ? _locator.ChunkSize : DefaultChunkSize;

		private FastpathArg LocatorArg => new FastpathArg(_locator.Locator);

		private Encoding Backend => _fastpath.Connector.Encodings.Backend;

		#endregion

		#region Read

		/// <summary>
		/// The whole text of a CLOB.
		/// </summary>
		public string Read()
		{
			CheckFreed();
			if (!IsClob)
				throw new InvalidCastException(SqlStrings.ErrorInvalidLobOidType);
			if (_locator.IsOverall)
				return Backend.GetString(_locator.Data);
			long length = DataLength;
			StringBuilder text = new StringBuilder((int)Math.Min(length, int.MaxValue));
			while (text.Length < length)
			{
				string chunk = ReadText(text.Length, (int)Math.Min(ChunkSize, length - text.Length));
				if (chunk.Length == 0)
					break;
				text.Append(chunk);
			}
			return text.ToString();
		}

		/// <summary>
		/// Reads the first length bytes into buffer (a BLOB's bytes, a CLOB's text in the backend
		/// encoding); returns the count read.
		/// </summary>
		public long Read(byte[] buffer, long length)
		{
			if (buffer == null)
				throw new ArgumentNullException(nameof(buffer));
			return ReadOffset(0, buffer, 0, (int)Math.Min(length, buffer.Length));
		}

		/// <summary>
		/// Reads up to length bytes from byte offset into buffer at bufferOffset (a CLOB gives its
		/// text in the backend encoding); returns the count read, 0 at the end.
		/// </summary>
		public long ReadOffset(long offset, byte[] buffer, int bufferOffset, int length)
		{
			CheckFreed();
			if (buffer == null)
				throw new ArgumentNullException(nameof(buffer));
			if (offset < 0 || length < 0 || bufferOffset < 0 || bufferOffset + length > buffer.Length)
				throw new ArgumentOutOfRangeException(nameof(length), SqlStrings.ErrorInvalidLobReadWriteLength);

			byte[] whole = IsClob ? (_clobBytes ?? (_clobBytes = Backend.GetBytes(Read()))) : _locator.IsOverall ? _locator.Data : null;
			if (whole != null)
			{
				int count = (int)Math.Max(0, Math.Min(length, whole.Length - offset));
				if (count > 0)
					Array.Copy(whole, offset, buffer, bufferOffset, count);
				return count;
			}

			int done = 0;
			while (done < length)
			{
				byte[] chunk = ReadUnits(offset + done, Math.Min(ChunkSize, length - done));
				if (chunk.Length == 0)
					break;
				int count = Math.Min(chunk.Length, length - done);
				Array.Copy(chunk, 0, buffer, bufferOffset + done, count);
				done += count;
			}
			return done;
		}

		/// <summary>
		/// Reads up to length characters of a CLOB from character offset into buffer; returns the
		/// count read, 0 at the end.
		/// </summary>
		internal long ReadChars(long offset, char[] buffer, int bufferOffset, int length)
		{
			CheckFreed();
			if (!IsClob)
				throw new InvalidCastException(SqlStrings.ErrorInvalidLobOidType);
			if (offset < 0 || length < 0 || bufferOffset < 0 || bufferOffset + length > buffer.Length)
				throw new ArgumentOutOfRangeException(nameof(length), SqlStrings.ErrorInvalidLobReadWriteLength);

			int done = 0;
			if (_locator.IsOverall)
			{
				string text = Backend.GetString(_locator.Data);
				done = (int)Math.Max(0, Math.Min(length, text.Length - offset));
				if (done > 0)
					text.CopyTo((int)offset, buffer, bufferOffset, done);
				return done;
			}
			while (done < length)
			{
				string chunk = ReadText(offset + done, Math.Min(ChunkSize, length - done));
				if (chunk.Length == 0)
					break;
				int count = Math.Min(chunk.Length, length - done);
				chunk.CopyTo(0, buffer, bufferOffset + done, count);
				done += count;
			}
			return done;
		}

		/// <summary>
		/// READ(locator, 1-based offset, amount): up to amount units from the server.
		/// </summary>
		private byte[] ReadUnits(long offset, int amount)
		{
			return _fastpath.GetData(OscarLOBMap.FUN_READ, LocatorArg, new FastpathArg(offset + 1), new FastpathArg(amount)) ?? new byte[0];
		}

		private string ReadText(long offset, int amount)
		{
			return Backend.GetString(ReadUnits(offset, amount));
		}

		private void CheckFreed()
		{
			if (_freed)
				throw new ObjectDisposedException(CLASSNAME);
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Frees a temporary LOB on the server (FREETEMP); it cannot be read afterwards. A LOB of a
		/// table row holds nothing on the server to free and stays readable (the reader disposes
		/// it after GetString/GetValue). Calling this again does nothing.
		/// </summary>
		public void Dispose()
		{
			if (!_isTemporary || _freed)
				return;
			_freed = true;
			try
			{
				_fastpath.CallOnSession(OscarLOBMap.FUN_FREETEMP, LocatorArg);
			}
			catch (Exception ex)
			{
				// Dispose also runs from the connector's ReadyForQuery handling; a failed release
				// must not break the statement that triggered it.
				OscarLogger.LogError(ex, "Freeing a temporary large object failed.");
			}
		}

		#endregion
	}
}
