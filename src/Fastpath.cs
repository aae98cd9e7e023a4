using System.Collections.Generic;
using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Calls the server's large-object functions for one connection and one lob type. The
	/// function OID comes from OscarLOBMap for the connector's ServerMajorVersion, the call goes
	/// out as an OscarFunctionCall, and the reply is read here up to its ReadyForQuery.
	/// </summary>
	internal class Fastpath
	{
		#region Fields

		private const string CLASSNAME = "Fastpath";

		private readonly OscarConnection _connection;

		/// <summary>
		/// The connector (server session) the connection held when this was made: locators belong
		/// to that session.
		/// </summary>
		private readonly OscarConnector _connector;

		#endregion

		#region Constructors

		/// <summary>
		/// Nothing is sent here; calls need the connection open on the same session.
		/// </summary>
		public Fastpath(OscarConnection connection, OscarLobType lobType)
		{
			_connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_connector = connection.InnerConnector;
			LobType = lobType;
		}

		#endregion

		#region Properties

		internal OscarLobType LobType { get; }

		/// <summary>
		/// The session's connector while the connection still holds it open; after the connection
		/// was closed (its connector may serve another connection by now) this throws.
		/// </summary>
		internal OscarConnector Connector
		{
			get
			{
				if (_connector == null || _connection.InnerConnector != _connector || !_connector.IsOpened)
					throw new InvalidOperationException("The connection is not open.");
				return _connector;
			}
		}

		/// <summary>
		/// Whether the session is still open, whoever holds it now; releasing a temporary LOB needs
		/// only this.
		/// </summary>
		internal bool SessionOpen => _connector != null && _connector.IsOpened;

		#endregion

		#region Calls

		/// <summary>
		/// The OID of a function (one of the OscarLOBMap.FUN_ names) for this lob type on the
		/// connected server's version. A version or name the map lacks is an OscarException rather
		/// than the NullReferenceException the map's lookup throws.
		/// </summary>
		internal int GetFunctionOid(string funName)
		{
			if (_connector == null)
				throw new InvalidOperationException("The connection is not open.");
			ServerMajorVersion version = _connector.ServerMajorVersion;
			try
			{
				return OscarLOBMap.getFunOidByFunName(version, LobType, funName);
			}
			catch (NullReferenceException)
			{
				throw new OscarException(SqlStrings.ErrorInvalidFuncType + " (" + LobType + " " + funName + ", " + version + ")");
			}
		}

		/// <summary>
		/// Calls the function by name and returns its result bytes (null when the server sent a
		/// null result).
		/// </summary>
		internal byte[] GetData(string funName, params FastpathArg[] args)
		{
			return FastpathCall(Connector, GetFunctionOid(funName), args);
		}

		/// <summary>
		/// Calls the function on the session even when the connection no longer holds it (to free
		/// a temporary LOB); does nothing once the session is closed.
		/// </summary>
		internal void CallOnSession(string funName, params FastpathArg[] args)
		{
			if (SessionOpen)
				FastpathCall(_connector, GetFunctionOid(funName), args);
		}

		/// <summary>
		/// Calls the function by name; its result must be an Int64 (8 bytes, big-endian).
		/// </summary>
		internal long GetLong(string funName, params FastpathArg[] args)
		{
			byte[] result = GetData(funName, args);
			if (result == null || result.Length < 8)
				throw new OscarException(SqlStrings.ErrorLessFunctionResultBufferLength);
			long value = 0;
			for (int i = 0; i < 8; i++)
				value = (value << 8) | result[i];
			return value;
		}

		/// <summary>
		/// Calls the function by name; its result is a locator text in the backend encoding.
		/// </summary>
		internal string GetLocator(string funName, params FastpathArg[] args)
		{
			byte[] result = GetData(funName, args);
			if (result == null || result.Length == 0)
				throw new OscarException(SqlStrings.ErrorInvalidLocatorByteLength);
			return Connector.Encodings.Backend.GetString(result);
		}

		/// <summary>
		/// Sends one function call and reads the reply. Errors the server sent are thrown together
		/// after its ReadyForQuery, so the stream is left at a message boundary either way.
		/// Temporary LOBs of the connector are not touched here: their release after a
		/// statement's ReadyForQuery itself calls this.
		/// </summary>
		private static byte[] FastpathCall(OscarConnector connector, int functionOid, FastpathArg[] args)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "FastpathCall", functionOid);
			lock (connector)
			{
				using (connector.BlockNotificationThread())
				{
					new OscarFunctionCall(functionOid, args).WriteToStream(connector);
					connector.Stream.Flush();
					return ReceiveResult(connector);
				}
			}
		}

		private static byte[] ReceiveResult(OscarConnector connector)
		{
			Stream stream = connector.Stream;
			List<OscarError> errors = new List<OscarError>();
			byte[] result = null;
			while (true)
			{
				int id = OscarUtil.ReadByte(stream);
				switch (id)
				{
					case 'V':
						int length = OscarUtil.ReadInt32(stream);
						result = length < 0 ? null : OscarUtil.ReadBytes(stream, length);
						break;

					case 'E':
						errors.Add(new OscarError(connector, stream));
						break;

					case 'N':
						connector.FireNotice(new OscarError(connector, stream));
						break;

					case 'A':
						connector.FireNotification(new OscarNotificationEventArgs(connector, stream, false));
						break;

					case 163:
						// A frame header, as OscarState skips it: a message sent while idle comes framed.
						OscarUtil.ReadBytes(stream, 2);
						break;

					case 'Z':
						// As in OscarState: from protocol V3 on, a status byte and the LSN follow.
						if (connector.ProtocolVersion >= ProtocolVersion.PROTOCOL_V3)
						{
							connector.TransactionStatus = (byte)OscarUtil.ReadByte(stream);
							long lsn = OscarUtil.ReadInt64(stream);
							if (connector.WaitSyncRead)
								SyncLsn.Set(connector.ThreadSyncRead, lsn);
						}
						if (errors.Count > 0)
							throw new OscarException(errors);
						return result;

					default:
						// The stream position can no longer be trusted.
						connector.Dispose();
						throw new DataException(SqlStrings.UnknownResponse(string.Format("0x{0:X2}", id)));
				}
			}
		}

		#endregion
	}
}
