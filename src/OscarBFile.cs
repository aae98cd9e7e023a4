using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// A BFILE value: a locator (LobLocator's format) naming a file the server reads for the
	/// client. The BFILE functions exist from server version 5.7 on; older versions throw on use.
	/// </summary>
	public sealed class OscarBFile
	{
		#region Fields

		private const string CLASSNAME = "OscarBFile";

		/// <summary>
		/// Read size per function call when the locator names no chunk size.
		/// </summary>
		private const int DefaultChunkSize = 32768;

		private readonly Fastpath _fastpath;
		private readonly LobLocator _locator;

		#endregion

		#region Constructors

		/// <summary>
		/// Nothing is sent until the file is read.
		/// </summary>
		public OscarBFile(OscarConnection connection, string locator)
		{
			_fastpath = new Fastpath(connection, OscarLobType.BFILE_FUNC);
			_locator = new LobLocator(locator);
			if (!_locator.Supported)
				throw new OscarException(SqlStrings.ErrorInvalidLocatorByteLength + " (" + (locator != null && locator.Length > 64 ? locator.Substring(0, 64) + "..." : locator) + ")");
		}

		#endregion

		#region Properties

		/// <summary>
		/// The file's length in bytes (GETPRECISELENGTH).
		/// </summary>
		public long DataLength
		{
			get { return _fastpath.GetLong(OscarLOBMap.FUN_GETPRECISELENGTH, LocatorArg); }
		}

		private FastpathArg LocatorArg => new FastpathArg(_locator.Locator);

		#endregion

		#region Read

		/// <summary>
		/// The whole file: the server opens it, it is read in chunks, and closed again.
		/// </summary>
		public byte[] Read()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "Read");
			int chunkSize = _locator.ChunkSize > 0 ? _locator.ChunkSize : DefaultChunkSize;
			_fastpath.GetData(OscarLOBMap.FUN_OPEN, LocatorArg);
			try
			{
				long length = DataLength;
				using (MemoryStream data = new MemoryStream())
				{
					while (data.Length < length)
					{
						int amount = (int)Math.Min(chunkSize, length - data.Length);
						byte[] chunk = _fastpath.GetData(OscarLOBMap.FUN_READ, LocatorArg, new FastpathArg(data.Length + 1), new FastpathArg(amount));
						if (chunk == null || chunk.Length == 0)
							break;
						data.Write(chunk, 0, chunk.Length);
					}
					return data.ToArray();
				}
			}
			finally
			{
				_fastpath.GetData(OscarLOBMap.FUN_CLOSE, LocatorArg);
			}
		}

		#endregion
	}
}
