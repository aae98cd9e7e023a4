/*
 * Implements the shared base of a per-connection state machine. Each operation a connector
 * forwards to its current state throws InvalidOperationException here unless a subclass overrides
 * it, and ChangeState moves a connector to another state by replacing its CurrentStateInstance.
 * The non-virtual helpers carry the wire protocol that every state shares: Query, Sync and
 * ProcessBackendResponses drain lazy response enumerators and dispose what they yield, while
 * ProcessBackendResponsesEnum first polls the socket against the command timeout and then picks
 * the V1 or V2 reader by request packet type. Both readers take one message code byte at a time
 * from the connector's stream, update connector state, yield descriptions, rows and completions,
 * and stop at ReadyForQuery or at an import, notification or redirect message. The socket helpers
 * reconnect to a port the server sends back, optionally setting TCP keepalive in a way that
 * depends on the platform.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OscarClient;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Reflection;
using System.Numerics;
using System.Data.OscarClient.Oscar.Protocol;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System.Data.OscarClient
{
	/// <summary>
	/// The states this code switches to come from static Instance members, so all per-connection
	/// data arrives through the OscarConnector argument of each method.
	/// </summary>
	internal abstract class OscarState
	{
		internal OscarState()
		{
		}

		#region State Methods (implemented by subclasses)

		/// <summary>
		/// Every default in this region throws with the state's ToString in the message, so an
		/// operation that the current state does not override fails at once rather than touching
		/// the stream.
		/// </summary>
		public virtual void Open(OscarConnector innerConnector)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual void Startup(OscarConnector innerConnector)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual void Authenticate(OscarConnector innerConnector, string password)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual IEnumerable<IServerResponseObject> QueryEnum(OscarConnector innerConnector, string commandText, object[] m_binds, int[] m_binds_type, int fetchsize, byte[] queryID, int arrayBindCount)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		/// <summary>
		/// Runs QueryEnum with no binds, a fetch size of zero, no query id and an array bind count
		/// of zero, then drains every response. Yielded rows are disposed and discarded, so only
		/// side effects and exceptions reach the caller.
		/// </summary>
		public void Query(OscarConnector innerConnector, string commandText)
		{
			IterateThroughAllResponses(QueryEnum(innerConnector, commandText, null, null, 0, null, 0));
		}

		public virtual void FunctionCall(OscarConnector innerConnector, OscarCommand command)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual void Parse(OscarConnector innerConnector, OscarParse parse)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual void Flush(OscarConnector innerConnector)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual IEnumerable<IServerResponseObject> SyncEnum(OscarConnector innerConnector)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public void TestNotify(OscarConnector innerConnector)
		{
			// With blank DefaultSchemas the command is a comment-only statement, which just checks
			// the round trip. Otherwise the configured schemas go first in the search path, for
			// example "a,b" gives SET SEARCH_PATH=a,b,"$USER",PUBLIC;.
			using (var command = new OscarCommand(StringExtensions.IsNullOrWhiteSpace(innerConnector.DefaultSchemas) ? "--Test valid" : "SET SEARCH_PATH=" + innerConnector.DefaultSchemas + ",\"$USER\",PUBLIC;", innerConnector))
			{
				command.ExecuteBlind();
			}
		}

		/// <summary>
		/// Any exception from TestNotify is replaced by a NotSupportedException that carries no
		/// message and no inner exception.
		/// </summary>
		public void TestConnector(OscarConnector innerConnector)
		{
			try
			{
				TestNotify(innerConnector);
			}
			catch (Exception ex)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>Empties responses from the server until there are no
		/// commands in progress. Used primarily to ensure that the server is
		/// in a sane state before command execution.</summary>
		public void EmptySync(OscarConnector innerConnector)
		{
			Stream stream = innerConnector.Stream;

			var command_packet = new OscarSync();
			command_packet.WriteToStream(innerConnector);
			stream.Flush();

			// Holds at most the five most recent non-trigger bytes, oldest first, which is the
			// order in which they are compared against expected_end.
			var last_seven = new Queue<int>(); // Circular queue
			byte[] expected_end = new byte[] { (byte)'Z', 0, 0, 0, 5 };

			while (true)
			{
				int id;
				switch (id = stream.ReadByte())
				{
					// ReadByte returns -1 at end of stream, so a closed connection ends the search
					// with EndOfStreamException instead of looping forever.
					case -1:
						throw new EndOfStreamException();
					// A trigger byte is never enqueued, because continue skips the enqueue below.
					// For example, with ... 'Z',0,0,0,5 buffered, an incoming 'I' matches and
					// returns. With 'X',0,0,0,5 buffered, the 'I' is dropped and the scan goes on.
					case (byte)'T':
					case (byte)'I':
					case (byte)'E':
						// Because the queue is capped at five, Count > 4 means it is exactly full,
						// so foreach walks all five bytes and i never runs past expected_end.
						if (last_seven.Count > 4)
						{
							bool matched = true;
							int i = 0;
							foreach (byte in_queue in last_seven)
							{
								if (in_queue != expected_end[i++])
								{
									matched = false;
									break;
								}
							}
							if (!matched)
								continue;
							return;
						}
						continue;
				}
				last_seven.Enqueue(id);
				if (last_seven.Count > 5)
					last_seven.Dequeue();
			}
		}

		public OscarRowDescription Sync(OscarConnector innerConnector)
		{
			OscarRowDescription returnRowDescription = null;
			// If several row descriptions arrive, the last one wins. Every other disposable
			// response is disposed here, and the method returns null when no description was seen.
			foreach (IServerResponseObject serverResponseObject in SyncEnum(innerConnector))
			{
				if (serverResponseObject is OscarRowDescription)
					returnRowDescription = serverResponseObject as OscarRowDescription;
				else if ((serverResponseObject as IDisposable) != null)
					(serverResponseObject as IDisposable).Dispose();
			}
			var shotMsg = SqlStrings.LogResponseCompleted("Sync", innerConnector?.Id);
            OscarLogger.LogDebug(shotMsg);
            innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(shotMsg,nameof(Sync));
            return returnRowDescription;
		}

		public virtual void Bind(OscarConnector innerConnector, OscarBind bind)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}
		public virtual void Execute(OscarConnector innerConnector, OscarExecute execute)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual IEnumerable<IServerResponseObject> ExecuteEnum(OscarConnector innerConnector, OscarExecute execute)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual void Describe(OscarConnector innerConnector, OscarDescribe describe)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual void CancelRequest(OscarConnector innerConnector)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual void ImportData(OscarConnector innerConnector)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual byte[] GetCopyData(OscarConnector innerConnector)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual void SendImportData(OscarConnector innerConnector, byte[] buf, int off, int len)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual void SendImportDone(OscarConnector innerConnector)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		public virtual void SendImportHandlerDone(OscarConnector innerConnector)
		{
			throw new InvalidOperationException("Internal Error! " + this);
		}

		/// <summary>
		/// Disposes the stream before the socket and sets both to null, so a second Close skips
		/// them. It then moves the connector to the closed state. A null connector makes the call
		/// do nothing.
		/// </summary>
		public virtual void Close(OscarConnector innerConnector)
		{
			if (innerConnector != null)
			{
				if (innerConnector.Stream != null)
				{
					innerConnector.Stream.Dispose();
					innerConnector.Stream = null;
				}

				if (innerConnector.Socket != null)
				{
					innerConnector.Socket.Dispose();
					innerConnector.Socket = null;
				}

				ChangeState(innerConnector, OscarClosedState.Instance);
			}
		}
		#endregion

		protected static void ChangeState(OscarConnector innerConnector, OscarState newState)
		{
			innerConnector.CurrentStateInstance = newState;
		}

		internal void ProcessBackendResponses(OscarConnector innerConnector)
		{
			// The completion log is written only after the whole enumeration has run; an exception
			// thrown while reading skips it.
			IterateThroughAllResponses(ProcessBackendResponsesEnum(innerConnector));

			var shotMsg = SqlStrings.LogResponseCompleted($"ProcessBackendResponses({nameof(OscarConnector)} {nameof(innerConnector)})", innerConnector?.Id);
			OscarLogger.LogDebug(shotMsg);
			innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(shotMsg, nameof(ProcessBackendResponses));
		}

		internal void ProcessBackendResponses(OscarConnector innerConnector, RequestMessages query)
		{
			IterateThroughAllResponses(ProcessBackendResponsesEnum(innerConnector, query));

			var shotMsg = SqlStrings.LogResponseCompleted($"ProcessBackendResponses({nameof(OscarConnector)} {nameof(innerConnector)}, ClientMessage query)", innerConnector?.Id);
			OscarLogger.LogDebug(shotMsg);
			innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(shotMsg, nameof(ProcessBackendResponses));
		}

		static void IterateThroughAllResponses(IEnumerable<IServerResponseObject> ienum)
		{
			// Forces a lazy reader to run to its end, so its side effects happen. Each yielded
			// object that implements IDisposable is disposed before the next message is read.
			foreach (IServerResponseObject serverResponseObject in ienum)
			{
				if (serverResponseObject as IDisposable != null)
					(serverResponseObject as IDisposable).Dispose();
			}
		}

		/// <summary>Loops processing responses from server.
		/// All responses which are not directed towards the client are processed.</summary>
		internal IEnumerable<IServerResponseObject> ProcessBackendResponsesEnum(OscarConnector innerConnector)
		{
			bool is_timeout_ex = false;
			try
			{
				// ProcessBackendResponsesInternal is an iterator, so this call only builds the
				// enumerator. Errors raised while reading the stream come out later as the caller
				// enumerates, outside this try block.
				return ProcessBackendResponsesInternal(innerConnector);
			}
			catch (Exception ex)
			{
                var errMsg = SqlStrings.LogResponseExceptionOccurred(innerConnector?.Id);
				if (is_timeout_ex)
				{
                    OscarLogger.LogError(new OscarException(SqlStrings.CommandTimeout(0), ex), errMsg);
                    innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(errMsg, nameof(ProcessBackendResponsesEnum));
                    throw;
				}
				else
				{
					OscarLogger.LogError(ex, errMsg);
					innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(errMsg, nameof(ProcessBackendResponsesEnum));
					throw;
				}
			}
		}

		/// <summary>Loops processing responses from server.
		/// All responses which are not directed towards the client are processed.</summary>
		internal IEnumerable<IServerResponseObject> ProcessBackendResponsesEnum(OscarConnector innerConnector, RequestMessages message)
		{
			bool is_timeout_ex = false;
			bool isSelect = false;
			bool isStartUp = false;

			//f. 判断socket connect是否已经超时。
			int timeout = innerConnector.Mediator.CommandTimeout;
			// A CommandTimeout of zero or less skips polling, so the reader then blocks on the
			// stream with no limit.
			if (innerConnector.Mediator.CommandTimeout > 0)
			{
				int timeout_tmp = 0;
				bool pollResult = true;
				do
				{
					// Each poll slice is capped at 2000 seconds (2,000,000,000 µs), which keeps
					// timeout * 1000000 inside int range. For example, a timeout of 4500 gives
					// polls of 2000 s, 2000 s and 500 s before giving up.
					if (timeout > SELECT_CHECK_OFFSET_TIME)
					{
						//微秒
						timeout_tmp = 2000000000;
					}
					else
					{
						timeout_tmp = timeout * 1000000;//微秒
					}
					pollResult = innerConnector.Socket.Poll(timeout_tmp, SelectMode.SelectRead);
					if (pollResult)
					{
						break;
					}
					timeout -= SELECT_CHECK_OFFSET_TIME;
				} while (timeout > 0);

				// On timeout, a cancel is sent only outside the startup and connected states and
				// only if none was sent already. The responses to the cancel are drained with the
				// first overload, and any failure there is only logged. The timeout exception is
				// thrown either way.
				if (!pollResult)
				{
					if (!(this is OscarStartupState) && !(this is OscarConnectedState) && !innerConnector.CancelRequestCalled)
					{
						try
						{
							innerConnector.CancelRequest();
							IterateThroughAllResponses(ProcessBackendResponsesEnum(innerConnector));
							var logMsg = SqlStrings.LogResponseCompleted($"ProcessBackendResponsesEnum({nameof(OscarConnector)} {nameof(innerConnector)}, ClientMessage {nameof(message)})", innerConnector?.Id);
							OscarLogger.LogDebug(logMsg);
							innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(logMsg, nameof(ProcessBackendResponsesEnum));
						}
						catch (Exception err)
						{
							OscarLogger.LogError(err, "命令处理超时");
						}
					}
					is_timeout_ex = true;
					throw new OscarException(SqlStrings.CommandTimeout(innerConnector.Mediator.CommandTimeout));
				}
			}
			// Fetch-style requests use the V2 reader, which wraps the stream and also accepts
			// QueryUniqueTag; every other request uses the V1 reader. A startup packet always
			// takes V1.
			if ((message is OscarSelectFetchPacket)
				|| (message is OscarPrepareExecuteFetchPacket)
				|| (message is OscarExecuteFetchPacket)
				|| (message is OscarFetchMorePacket))
			{
				isSelect = true;
			}
			if ((message is OscarStartupPacket))
			{
				isStartUp = true;
			}

			try
			{
				IEnumerable<IServerResponseObject> imResult = null;
				// As in the first overload, both readers are iterators. Only building them happens
				// inside this try; the reading happens during the caller's enumeration.
				if (isSelect == false || isStartUp)
				{
					imResult = ProcessBackendResponsesInternal(innerConnector);
				}
				else
				{
					imResult = ProcessBackendResponsesInternalV2(innerConnector);
				}
				return imResult;
			}
			catch (Exception ex)
			{
				var errMsg = SqlStrings.LogResponseExceptionOccurred(innerConnector?.Id);
				if (is_timeout_ex)
				{
					OscarLogger.LogError(new OscarException(SqlStrings.CommandTimeout(timeout), ex), errMsg);
					innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(errMsg, nameof(ProcessBackendResponsesEnum));
					throw;
				}
				else
				{
					OscarLogger.LogError(ex, errMsg);
					innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(errMsg, nameof(ProcessBackendResponsesEnum));
					throw;
				}
			}
		}

		protected IEnumerable<IServerResponseObject> ProcessBackendResponsesInternal(OscarConnector innerConnector)
		{
			// In an iterator, this using's Dispose runs when enumeration finishes, throws or is
			// disposed early. RequireReadyForQuery is therefore back to true after every pass,
			// however it ends.
			using (new ContextResetter(innerConnector))
			{
				OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "ProcessBackendResponses");
				Stream stream = innerConnector.Stream;
				OscarMediator mediator = innerConnector.Mediator;
				OscarRowDescription lastRowDescription = null;
				// Server errors are collected here and thrown together when ReadyForQuery arrives.
				// They are thrown at once only when RequireReadyForQuery is false.
				List<OscarError> errors = new List<OscarError>();
                {
                    var dialogMsg = SqlStrings.LogResponseReceiving(innerConnector?.Id);
                    innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(dialogMsg, nameof(ProcessBackendResponsesInternal));
                    OscarLogger.LogDebug(dialogMsg);
                }
                while (true)
				{
					// End of stream yields -1, which maps to IO_ERROR and becomes an IOException
					// below.
					int id = stream.ReadByte();
					var tmpMsg = SqlStrings.LogResponseReceived(id, innerConnector?.Id);
					innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(tmpMsg, nameof(ProcessBackendResponsesInternal));
					OscarLogger.LogDebug(tmpMsg);
					switch ((BackEndMessageCode)id)
					{
						case BackEndMessageCode.ErrorResponse:
							OscarError error = new OscarError(innerConnector, stream);

							// These codes are not recorded as errors and do not stop the loop.
							// They only set WaitingToMaster on the outer connection, and reading
							// continues.
							if (SlaveErrorCodes.Contains(error.Code))
							{
								// go to master for 0A502 error code.
								innerConnector.OuterConnection.WaitingToMaster = true;
							}
							else
							{
								error.ErrorSql = mediator.SqlSent;
								errors.Add(error);

								var erroMsg = SqlStrings.LogResponseReturnError(error.ErrorMessage, innerConnector?.Id);
								innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(erroMsg, nameof(ProcessBackendResponsesInternal));
								OscarLogger.LogError(erroMsg);
								if (innerConnector.RequireReadyForQuery == false)
								{
									// There will not be a ReadyForQuery response sent
									//  Hence, generate an exception
									throw new OscarException(errors);
								}
							}
							break;

						case BackEndMessageCode.ListenerResponse:
							OscarUtil.ReadInt32(stream);				//Pid
							// The pid is read and discarded. The port is the new port this client
							// must reconnect to, and zero is rejected.
							int port = OscarUtil.ReadInt32(stream);		// 获取监听端口	
							if (port == 0)
								throw new OscarException(SqlStrings.ResponseInvalidConnectionPort);

							// Close and Startup run on this state object, not on the connector's
							// new state. The base Close switches to closed, OpenConnection
							// reconnects to the same host on the new port and switches to
							// connected, and then Startup runs over the new stream. The
							// enumeration ends without waiting for ReadyForQuery.
							ChangeState(innerConnector, OscarConnectedState.Instance);
							Close(innerConnector);
							OpenConnection(innerConnector, port);
							ChangeState(innerConnector, OscarConnectedState.Instance);
							Startup(innerConnector);
							yield break;

						case BackEndMessageCode.RowDescription:
							// The description is stored on LastRequest because the row cases below
							// decode against LastRequest.RowDescription, not the local variable.
							// It is also added to the query plan cache when the last request's id
							// and text are known.
							lastRowDescription = new OscarRowDescription(stream, innerConnector, innerConnector.IdToNameMappings, innerConnector.Encodings);
							innerConnector.LastRequest.RowDescription = lastRowDescription;

							string reqId, commandText;
							if (innerConnector.LastRequest.TryGetLastRequest(out reqId, out commandText))
							{
								innerConnector.QueryPlanAdd(reqId, commandText, lastRowDescription);
							}

							yield return lastRowDescription;
							break;

						case BackEndMessageCode.DataRow:
							// The final flag is false here and true for BinaryRow; it is the only
							// difference between the two row cases.
							yield return new ForwardsOnlyRow(new StringRowReader(innerConnector.LastRequest.RowDescription, stream, innerConnector, false));
							break;

						case BackEndMessageCode.BinaryRow:
							yield return new ForwardsOnlyRow(new StringRowReader(innerConnector.LastRequest.RowDescription, stream, innerConnector, true));
							break;

						case BackEndMessageCode.ReadyForQuery:
							// The state becomes ready before any collected errors are thrown, so
							// the connector can be used again after the exception.
							ChangeState(innerConnector, OscarReadyState.Instance);
							innerConnector.InResponseProcess = false;
							// From protocol V3 on, ReadyForQuery also carries a transaction status
							// byte and an 8-byte LSN. The LSN is recorded for ThreadSyncRead only
							// when WaitSyncRead is set.
							if (innerConnector.ProtocolVersion >= ProtocolVersion.PROTOCOL_V3)
							{
								innerConnector.TransactionStatus = (byte)OscarUtil.ReadByte(stream);
								long lsn = OscarUtil.ReadInt64(stream);
								if (innerConnector.WaitSyncRead)
								{
									SyncLsn.Set(innerConnector.ThreadSyncRead, lsn);
								}
							}

							// Temporary LOBs are disposed and cleared only on the error-free path,
							// because the throw comes first.
							if (errors.Count > 0)
								throw new OscarException(errors);
							else if (innerConnector.TempLobList.Count > 0)
							{
								innerConnector.TempLobList.ForEach(lob => { lob.Dispose(); });
								innerConnector.TempLobList.Clear();
							}
							yield break;

						case BackEndMessageCode.BackendKeyData:
							// The pid and key are kept as the connector's cancel request data for
							// later cancels.
							int pid = OscarUtil.ReadInt32(stream);
							int key = OscarUtil.ReadInt32(stream);
							innerConnector.CancelRequestInstance = new OscarCancelRequest(pid, key);
							break;

						case BackEndMessageCode.NoticeResponse:
							innerConnector.FireNotice(new OscarError(innerConnector, stream));
							break;

						case BackEndMessageCode.CompletedResponse:
							var completedMsg = SqlStrings.LogResponsePacketCompleted(innerConnector?.Id);
							innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(completedMsg, nameof(ProcessBackendResponsesInternal));
							OscarLogger.LogDebug(completedMsg);
							yield return new CompletedResponse(stream, innerConnector);
							break;

						case BackEndMessageCode.CursorResponse:
							OscarEventLog.LogMsg(SqlStrings.LogProtocolMessages("CursorResponse"), LogLevel.Trace);
							Oscar.Protocol.ServerResponsePacket.CursorResponsePacket cursorResponsePacket = ProtocolFactory.Instance.CreateCursorResponsePacket(stream, innerConnector);
							cursorResponsePacket.receiveFrom();
							// Reads the cursor packet and stores the cursor name on the connector.
							// Nothing is yielded, and the loop goes on.
							innerConnector.CursorName = cursorResponsePacket.getCursorName();
							break;

						case BackEndMessageCode.EmptyQueryResponse:
							OscarEventLog.LogMsg(SqlStrings.LogProtocolMessages("EmptyQueryResponse"), LogLevel.Trace);
							// The payload string is read only to advance the stream past it.
							OscarUtil.ReadString(stream, innerConnector.Encodings);		//Empty payload
							break;

						case BackEndMessageCode.ImportDone:
							// Stores the imported row count on the mediator and ends the pass
							// without waiting for ReadyForQuery.
							ImportDoneResponse(innerConnector);
							yield break;

						case BackEndMessageCode.NotificationResponse:
							innerConnector.FireNotification(new OscarNotificationEventArgs(innerConnector, stream, false));
							// When a notification thread is running, each notification ends the
							// pass, so that thread gets control back after one event.
							if (innerConnector.NotificationThreadIsRunning)
							{
								yield break;
							}
							break;

						case BackEndMessageCode.IO_ERROR:
							throw new IOException();

						case BackEndMessageCode.EndianResponse:
							//最后一路由响应
							stream.ReadByte();
							break;

						case BackEndMessageCode.AuthenticationRequest:
							//authenticate response.
							ProtocolFactory.Instance.CreateAuthticationPacket(stream, ref innerConnector, ProtocolVersion.PROTOCOL_V1).receiveFrom();
							break;

						case BackEndMessageCode.ParameterStatus:
							OscarParameterStatus param = new OscarParameterStatus(stream, innerConnector.Encodings);
							// Only the MPP flag is taken from the parameter status message.
							innerConnector.IsMppConnection = param.IsMppConnection();
							break;

						case BackEndMessageCode.NewnetResponse:
							ProtocolFactory.Instance.CreateAuthticationPacket(stream, ref innerConnector, ProtocolVersion.PROTOCOL_V2).receiveFrom();
							break;

						case BackEndMessageCode.Newnet3Response:
							ProtocolFactory.Instance.CreateAuthticationPacket(stream, ref innerConnector, ProtocolVersion.PROTOCOL_V3).receiveFrom();
							break;

						case BackEndMessageCode.NormalResultPacketTag:
							byte[] header = new byte[2];
							// The two header bytes are consumed and discarded; the compressed case
							// below does the same.
							stream.Read(header, 0, header.Length);
							break;

						case BackEndMessageCode.CompressResultPacketTag:
							byte[] lheader = new byte[2];
							stream.Read(lheader, 0, lheader.Length);
							break;

						case BackEndMessageCode.ParameterDescription:
							// Skips the message: a 4-byte length, a 2-byte count, then one 4-byte
							// value per parameter. For example, a count of 3 skips 12 more bytes.
							OscarUtil.ReadInt32(stream);  // message length
							int cntParamDesc = OscarUtil.ReadInt16(stream);
							for (int i = 0; i < cntParamDesc; i++)
								OscarUtil.ReadInt32(stream);
							break;

						case BackEndMessageCode.ParamInfoPacket:
							{
								yield return new OscarParamInfoList(stream, innerConnector.Encodings);
								break;
							}

						case BackEndMessageCode.ImportHandlerData:
							OscarEventLog.LogMsg(SqlStrings.LogProtocolMessages("ImportHandlerData"), LogLevel.Trace);
							// Ends the pass without reading a payload, leaving the rest of the
							// message to the import-handling code.
							yield break;

						case BackEndMessageCode.ImportData:
							OscarEventLog.LogMsg(SqlStrings.LogProtocolMessages("ImportData"), LogLevel.Trace);
							// Switches to the import state before calling ImportData on the
							// connector, then keeps reading messages in this loop.
							ChangeState(innerConnector, OscarImportState.Instance);
							innerConnector.ImportData();
							break;

						default:
							// The connector is disposed before throwing. The message shows the
							// code as two hex digits, for example 63 becomes "0x3F".
							innerConnector.Dispose();
							throw new DataException(SqlStrings.UnknownResponse(string.Format("0x{0:X2}", id)));
					}
				}
			}
		}


		//f. V2版本读，思路是增加select，是的网络IO和CPU计算能够重叠起来。
		//f. V2版本开始支持query_cache技术，当前仅在此版本开始支持
		protected IEnumerable<IServerResponseObject> ProcessBackendResponsesInternalV2(OscarConnector innerConnector)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "ProcessBackendResponsesV2");
			// One two-byte buffer is allocated per enumeration, so every QueryId set during that
			// enumeration refers to the same array, overwritten in place.
			byte[] planid = new byte[2];
			using (new ContextResetter(innerConnector))
			{
				// All messages in this reader are read through the protocol stream wrapper, not
				// directly from the connector's stream.
				Stream stream = new OscarProtocalStream(innerConnector.Stream);
				OscarMediator mediator = innerConnector.Mediator;
				OscarRowDescription lastRowDescription = null;
				List<OscarError> errors = new List<OscarError>();
				{
                    var dialogMsg = SqlStrings.LogResponseReceiving(innerConnector?.Id);
                    innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(dialogMsg, nameof(ProcessBackendResponsesInternalV2));
                    OscarLogger.LogDebug(dialogMsg);
                }
				while (true)
				{
					int id = stream.ReadByte();
					var tmpMsg = SqlStrings.LogResponseReceived(id, innerConnector?.Id);
					innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(tmpMsg, nameof(ProcessBackendResponsesInternalV2));
					OscarLogger.LogDebug(tmpMsg);
					switch ((BackEndMessageCode)id)
					{
						case BackEndMessageCode.ErrorResponse:
							OscarError error = new OscarError(innerConnector, stream);
							if (SlaveErrorCodes.Contains(error.Code))
							{
								// go to master for 0A502 error code.
								innerConnector.OuterConnection.WaitingToMaster = true;
							}
							else
							{
								error.ErrorSql = mediator.SqlSent;
								errors.Add(error);

                                var erroMsg = SqlStrings.LogResponseReturnError(error.ErrorMessage, innerConnector?.Id);
                                innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(erroMsg, nameof(ProcessBackendResponsesInternalV2));
								OscarLogger.LogError(erroMsg);
								if (innerConnector.RequireReadyForQuery == false)
								{
									// There will not be a ReadyForQuery response sent
									//  Hence, generate an exception
									throw new OscarException(errors);
								}
							}
							break;

						case BackEndMessageCode.ListenerResponse:
							OscarUtil.ReadInt32(stream);				//Pid
							int port = OscarUtil.ReadInt32(stream);		// 获取监听端口	
							if (port == 0)
								throw new OscarException(SqlStrings.ResponseInvalidConnectionPort);

							ChangeState(innerConnector, OscarConnectedState.Instance);
							Close(innerConnector);
							OpenConnection(innerConnector, port);
							ChangeState(innerConnector, OscarConnectedState.Instance);
							Startup(innerConnector);
							yield break;

						case BackEndMessageCode.RowDescription:
							lastRowDescription = new OscarRowDescription(stream, innerConnector, innerConnector.IdToNameMappings, innerConnector.Encodings);
							innerConnector.LastRequest.RowDescription = lastRowDescription;

							string reqId, commandText;
							if (innerConnector.LastRequest.TryGetLastRequest(out reqId, out commandText))
							{
								innerConnector.QueryPlanAdd(reqId, commandText, lastRowDescription);
							}

							yield return lastRowDescription;
							break;

						case BackEndMessageCode.DataRow:
							yield return new ForwardsOnlyRow(new StringRowReader(innerConnector.LastRequest.RowDescription, stream, innerConnector, false));
							break;

						case BackEndMessageCode.BinaryRow:
							yield return new ForwardsOnlyRow(new StringRowReader(innerConnector.LastRequest.RowDescription, stream, innerConnector, true));
							break;

						case BackEndMessageCode.ReadyForQuery:
							ChangeState(innerConnector, OscarReadyState.Instance);
							innerConnector.InResponseProcess = false;
							if (innerConnector.ProtocolVersion >= ProtocolVersion.PROTOCOL_V3)
							{
								innerConnector.TransactionStatus = (byte)OscarUtil.ReadByte(stream);
								long lsn = OscarUtil.ReadInt64(stream);
								if (innerConnector.WaitSyncRead)
								{
									SyncLsn.Set(innerConnector.ThreadSyncRead, lsn);
								}
							}

							if (errors.Count > 0)
								throw new OscarException(errors);
							else if (innerConnector.TempLobList.Count > 0)
							{
								innerConnector.TempLobList.ForEach(lob => { lob.Dispose(); });
								innerConnector.TempLobList.Clear();
							}
							yield break;

						case BackEndMessageCode.BackendKeyData:
							int pid = OscarUtil.ReadInt32(stream);
							int key = OscarUtil.ReadInt32(stream);
							innerConnector.CancelRequestInstance = new OscarCancelRequest(pid, key);
							break;

						case BackEndMessageCode.NoticeResponse:
							innerConnector.FireNotice(new OscarError(innerConnector, stream));
							break;

						case BackEndMessageCode.CompletedResponse:
							var completedMsg=SqlStrings.LogResponsePacketCompleted(innerConnector?.Id);
							innerConnector?.OuterConnection?.BenchmarkWatch?.Mark(completedMsg, nameof(ProcessBackendResponsesInternalV2));
							OscarLogger.LogDebug(completedMsg);
							yield return new CompletedResponse(stream, innerConnector);
							break;

						case BackEndMessageCode.CursorResponse:
							OscarEventLog.LogMsg(SqlStrings.LogProtocolMessages("CursorResponse"), LogLevel.Trace);
							Oscar.Protocol.ServerResponsePacket.CursorResponsePacket cursorResponsePacket = ProtocolFactory.Instance.CreateCursorResponsePacket(stream, innerConnector);
							cursorResponsePacket.receiveFrom();
							innerConnector.CursorName = cursorResponsePacket.getCursorName();
							break;

						case BackEndMessageCode.EmptyQueryResponse:
							OscarEventLog.LogMsg(SqlStrings.LogProtocolMessages("EmptyQueryResponse"), LogLevel.Trace);
							OscarUtil.ReadString(stream, innerConnector.Encodings);		//Empty payload
							break;

						case BackEndMessageCode.ImportDone:
							ImportDoneResponse(innerConnector);
							yield break;

						case BackEndMessageCode.NotificationResponse:
							innerConnector.FireNotification(new OscarNotificationEventArgs(innerConnector, stream, false));
							if (innerConnector.NotificationThreadIsRunning)
							{
								yield break;
							}
							break;

						case BackEndMessageCode.IO_ERROR:
							throw new IOException();

						case BackEndMessageCode.EndianResponse:
							//最后一路由响应
							stream.ReadByte();
							break;

						case BackEndMessageCode.AuthenticationRequest:
							ProtocolFactory.Instance.CreateAuthticationPacket(stream, ref innerConnector, ProtocolVersion.PROTOCOL_V1).receiveFrom();
							break;

						case BackEndMessageCode.NewnetResponse:
							ProtocolFactory.Instance.CreateAuthticationPacket(stream, ref innerConnector, ProtocolVersion.PROTOCOL_V2).receiveFrom();
							break;

						case BackEndMessageCode.Newnet3Response:
							ProtocolFactory.Instance.CreateAuthticationPacket(stream, ref innerConnector, ProtocolVersion.PROTOCOL_V3).receiveFrom();
							break;

						case BackEndMessageCode.NormalResultPacketTag:
							byte[] header = new byte[2];
							stream.Read(header, 0, header.Length);
							break;

						case BackEndMessageCode.CompressResultPacketTag:
							byte[] lheader = new byte[2];
							stream.Read(lheader, 0, lheader.Length);
							break;

						case BackEndMessageCode.QueryUniqueTag:
							//f. 获取QUERYUNIQUENEW标签
							{
								// Reads the two-byte query id into the shared buffer and publishes
								// it as the connector's QueryId. Nothing is yielded.
								stream.Read(planid, 0, 2);
								innerConnector.QueryId = planid;
								break;
							}

						case BackEndMessageCode.ParameterDescription:
							OscarUtil.ReadInt32(stream);
							int cntParamDesc = OscarUtil.ReadInt16(stream);
							for (int i = 0; i < cntParamDesc; i++)
								OscarUtil.ReadInt32(stream);
							break;

						case BackEndMessageCode.ParamInfoPacket:
							{
								yield return new OscarParamInfoList(stream, innerConnector.Encodings);
								break;
							}

						case BackEndMessageCode.ImportHandlerData:
							OscarEventLog.LogMsg(SqlStrings.LogProtocolMessages("ImportHandlerData"), LogLevel.Trace);
							yield break;

						case BackEndMessageCode.ImportData:
							OscarEventLog.LogMsg(SqlStrings.LogProtocolMessages("ImportData"), LogLevel.Trace);
							ChangeState(innerConnector, OscarImportState.Instance);
							innerConnector.ImportData();
							break;

						default:
							// Unlike the V1 reader, this one throws without disposing the
							// connector.
							throw new DataException(SqlStrings.UnknownResponse("0x" + id.ToString("X2")));
					}
				}
			}
		}

		protected void OpenConnection(OscarConnector innerConnector, int port)
		{
			// A connection timeout of int.MaxValue means no limit. Any other value is taken as
			// seconds.
			int connTimeOut = innerConnector.ConnectionTimeout;
			bool keepliveFlag = innerConnector.Keepalived;
			int keepli_time = innerConnector.KeepaliveTime;
			int keepli_intvl = innerConnector.KeepaliveInterval;
			TimeSpan ts = new TimeSpan(0);
			bool isInfiniteTimeOut = (int.MaxValue == connTimeOut);

			if (isInfiniteTimeOut == false)
				ts = TimeSpan.FromSeconds(connTimeOut);

			try
			{
				Socket socket = Connect(innerConnector.Host, port, ts, isInfiniteTimeOut, keepliveFlag, keepli_time, keepli_intvl);
				// A null socket or one that is not connected counts as failure. A socket that
				// exists is disposed first.
				if (socket == null || socket.Connected == false)
				{
					if (socket != null)
					{
						socket.Dispose();
						socket = null;
					}
					throw new OscarException(SqlStrings.NewConnectionFailed);
				}

                //Make a NetworkStream out of the Socket then make that our Stream.
                Stream netStream = new NetworkStream(socket, true);
				// The NetworkStream owns the socket, so disposing the stream also closes it. It is
				// wrapped in a BufferedStream for the readers above.
				innerConnector.Stream = new BufferedStream(netStream);

				// Save the Socket on the Connector.
				innerConnector.Socket = socket;
				OscarEventLog.LogMsg(SqlStrings.LogConnectedTo(innerConnector.Host, innerConnector.Port), LogLevel.Debug);
				ChangeState(innerConnector, OscarConnectedState.Instance);
			}
			catch (System.Net.Sockets.SocketException)
			{
				// Socket errors pass through unchanged; all other failures are wrapped in an
				// OscarException that keeps the original as its inner exception.
				throw;
			}
			catch (Exception e)
			{
				throw new OscarException(e.Message, e);
			}
		}

		/// <summary>
		/// Error codes that send work to the master through WaitingToMaster rather than being
		/// reported as errors.
		/// </summary>
		static readonly string[] SlaveErrorCodes = new[] { "0A502", "08003", "08001" };

		internal void ImportDoneResponse(OscarConnector Connector)
		{
			// Reads the count from the connector's own stream, whichever stream the calling reader
			// uses.
			Stream stream = Connector.Stream;

			//Indicate how many rows are imported.
			Connector.Mediator.AffectedCountImportData = OscarUtil.ReadInt32(stream);
		}

		protected static Socket TryConnectParallel(string hostName, int port, TimeSpan ts, bool isInfiniteTimeOut)
		{
			Socket socket = null;
			var addressList = Dns.GetHostAddressesAsync(hostName);

			// The DNS lookup is awaited with the given timeout. More than MaxParallelIpAddresses
			// results returns null without any connect attempt.
			addressList.Wait(ts);
			IPAddress[] arr = addressList.Result;
			if (arr.Length > MaxParallelIpAddresses)
			{
				return socket;
			}
			foreach (var addr in arr)
			{
				if (addr.AddressFamily == AddressFamily.InterNetwork)
				{
					addr.ToString();
					continue;
				}
				if (addr.AddressFamily == AddressFamily.InterNetworkV6)
				{
					addr.ToString();
					continue;
				}
			}
			// Starts a connect to every resolved address at once and waits for the first to
			// succeed, with no limit or up to ts. Returns null when the wait runs out.
			var task = ParallelConnectAsync(arr, port);
			if (isInfiniteTimeOut)
			{
				if (!task.Wait(-1))
				{
					return socket;
				}
			}
			else
			{
				if (!task.Wait(ts))
				{
					return socket;
				}
			}
			socket = task.Result;
			return socket;
		}
		protected static Socket Connect(string serverName, int port, TimeSpan timeout, bool isInfiniteTimeout, bool enableKeepalive, int keepalive_time, int keepalive_intervl)
		{
			// Only the last IPv4 and the last IPv6 address from DNS are kept, IPv4 first. For
			// example, v4a, v6a, v4b leads to attempts on v4b and then v6a.
			IPAddress[] serverAddresses = Dns.GetHostAddresses(serverName);
			IPAddress ipaddress4 = null;
			IPAddress ipAddress6 = null;
			foreach (var addr in serverAddresses)
			{
				if (addr.AddressFamily == AddressFamily.InterNetwork)
				{
					ipaddress4 = addr;
					addr.ToString();
					continue;
				}
				if (addr.AddressFamily == AddressFamily.InterNetworkV6)
				{
					ipAddress6 = addr;
					addr.ToString();
					continue;
				}
			}

			serverAddresses = new IPAddress[] { ipaddress4, ipAddress6 };

			Socket[] sockets = new Socket[2];
			CancellationTokenSource cts = null;
			if (isInfiniteTimeout == false)
			{
				// The token callback disposes any socket that has not connected yet. This makes a
				// blocked Connect fail, so the loop moves on or ends when the time runs out.
				cts = new CancellationTokenSource(timeout);
				cts.Token.Register(() =>
				{
					for (int i = 0; i < sockets.Length; i++)
					{
						Socket socket = sockets[i];
						try
						{
							if (socket != null && !socket.Connected)
							{
								socket.Dispose();
								sockets[i] = null;
							}
						}
						catch { }
					}
				});
			}
			Socket returnSocket = null;
			try
			{
				for (int i = 0; i < sockets.Length; i++)
				{
					try
					{
						// A null slot, meaning there is no address of that family, is skipped.
						// Exceptions from one attempt are swallowed so the next family is tried.
						if (serverAddresses[i] != null)
						{
							sockets[i] = new Socket(serverAddresses[i].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
							if (enableKeepalive)
							{
								// Keepalive settings are applied before Connect, while the socket
								// is still new.
								SetKeepAliveValues(ref sockets[i], keepalive_time, keepalive_intervl);
							}
							sockets[i].Connect(serverAddresses[i], port);
							// The timeout callback may have set the slot to null in the meantime,
							// hence the check before using it.
							if (sockets[i] != null)
							{
								if (sockets[i].Connected)
								{
									returnSocket = sockets[i];
									break;
								}
								sockets[i].Dispose();
								sockets[i] = null;
							}
						}
					}
					catch { }
				}
			}
			finally
			{
				if (cts != null)
					cts.Dispose();
			}
			// Null when no address connected within the timeout.
			return returnSocket;
		}
		static Task<Socket> ParallelConnectAsync(IPAddress[] serverAddresses, int port)
		{
			TaskCompletionSource<Socket> tcs = new TaskCompletionSource<Socket>();

			if (serverAddresses == null)
			{
				throw new ArgumentNullException("serverAddresses");
			}
			if (serverAddresses.Length == 0)
			{
				throw new ArgumentOutOfRangeException("serverAddresses");
			}

			List<Socket> sockets = new List<Socket>(serverAddresses.Length);
			List<Task> connectTasks = new List<Task>(serverAddresses.Length);
			// State shared by all helper continuations: the last failure seen, and the number of
			// attempts not yet settled, starting at the address count.
			StrongBox<Exception> lastException = new StrongBox<Exception>();
			StrongBox<int> pendingCompleteCount = new StrongBox<int>(serverAddresses.Length);

			foreach (IPAddress addr in serverAddresses)
			{
				Socket socket = new Socket(addr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				sockets.Add(socket);
				try
				{
					// Async connect.
					connectTasks.Add(socket.ConnectAsync(addr, port));
				}
				catch (Exception e)
				{
					// However, exceptions can be thrown immediately.
					connectTasks.Add(Task.FromException(e));
				}
			}

			for (int i = 0; i < sockets.Count; i++)
			{
				ParallelConnectHelper(sockets[i], connectTasks[i], tcs, pendingCompleteCount, lastException, sockets);
			}

			return tcs.Task;
		}
		static async void ParallelConnectHelper(Socket socket, Task connectTask, TaskCompletionSource<Socket> tcs, StrongBox<Int32> pendingCompleteCount, StrongBox<Exception> lastError, List<Socket> sockets)
		{
			// The first attempt to connect wins through TrySetResult and disposes the other
			// sockets. Later successes see TrySetResult return false and are treated as failures.
			bool success = false;
			try
			{
				await connectTask.ConfigureAwait(false);

				// Try to complete the task.
				success = tcs.TrySetResult(socket);
				if (success)
				{
					// Clean-up other sockets.
					foreach (Socket otherSocket in sockets)
					{
						if (otherSocket != socket)
						{
							otherSocket.Dispose();
						}
					}
					return;
				}
			}
			catch (Exception e)
			{
				// Store the exception so we can report it if it's our last one.
				Interlocked.Exchange(ref lastError.Value, e);

			}
			finally
			{
				if (!success)
				{
					// The winner never decrements, so the count reaches zero only when every
					// attempt fails. With three addresses and one success, it stops at one.
					if (Interlocked.Decrement(ref pendingCompleteCount.Value) == 0)
					{
						// fail last, re-throw exception on joined task
						if (lastError.Value != null)
						{
							// The last stored exception faults the joined task. If none was stored
							// the task is canceled, and then every socket is disposed.
							tcs.TrySetException(lastError.Value);
						}
						else
						{
							tcs.TrySetCanceled();
						}
						foreach (Socket otherSocket in sockets)
						{
							otherSocket.Dispose();
						}
					}
				}
			}
		}
		internal static void SetKeepAliveValues(ref Socket socket, int time, int interval)
		{
			// Windows uses IOControl with explicit times. .NET Core 1 and 2 only turn keepalive
			// on, ignoring time and interval. Other runtimes use the reflection path.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				SetKeepAlive(socket, time, interval);
				return;
			}
			var buildVersion = RuntimeInformation.FrameworkDescription;
			if (buildVersion.Contains(".NET Core 1") || buildVersion.Contains(".NET Core 2"))
			{
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
				return;
			}
			SetKeepAlive_Core3(socket, time, interval);
		}

		private static bool SetKeepAlive_Core3(Socket sock, int time, int interval)
		{
			bool isset = true;
			try
			{
				// The type lookup is case-insensitive and throws if nothing is found. Any failure
				// in this block makes the method return false.
				Assembly sockLib = Assembly.Load("System.Net.Sockets");

				//1. Type
				Type T_Socket = sockLib.GetType("System.Net.Sockets.socket", true, true);
				Type T_SocOptLvl = sockLib.GetType("System.Net.Sockets.SocketOptionLevel");
				Type T_SocOptName = sockLib.GetType("System.Net.Sockets.SocketOptionName");

				//2： MethodInfo
				MethodInfo mtSetSockOpt = T_Socket.GetMethod("SetSocketOption", new Type[] { T_SocOptLvl, T_SocOptName, typeof(bool) });
				MethodInfo mtSetSockOpt1 = T_Socket.GetMethod("SetSocketOption", new Type[] { T_SocOptLvl, T_SocOptName, typeof(int) });
				mtSetSockOpt.Invoke(sock, new Object[] { 0xffff, 0x0008, true });
				mtSetSockOpt1.Invoke(sock, new Object[] { (int)SocketOptionLevel.Tcp, 16, 10 });
				// Time and interval come in as milliseconds and are passed as whole seconds, so
				// 60000 becomes 60 and values under 1000 become 0.
				mtSetSockOpt1.Invoke(sock, new Object[] { (int)SocketOptionLevel.Tcp, 3, time / 1000 });
				mtSetSockOpt1.Invoke(sock, new Object[] { (int)SocketOptionLevel.Tcp, 17, interval / 1000 });
			}
			catch
			{
				isset = false;
			}
			return isset;
		}

		private static bool SetKeepAlive(Socket sock, int time, int interval)
		{
			bool isset = true;
			try
			{
				// Builds the 12-byte block for IOControl: three little-endian ints holding the
				// on/off flag, the idle time and the interval.
				byte[] inValue = new byte[12];
				int[] valuesToExchange = new int[3];

				/* 启动Keep-Alive的探测机制 */
				if (time == 0 || interval == 0)
					valuesToExchange[0] = 0;
				else
					valuesToExchange[0] = 1;
				// A zero time or interval turns probing off, but both values are still written to
				// the block.
				valuesToExchange[1] = time;        /* Keep-Alive的空闲时长，单位为毫秒 */
				valuesToExchange[2] = interval;    /* Keep-Alive的探测时间间隔，单位为毫秒 */
				for (int i = 0; i < valuesToExchange.Length; i++)
				{
					/* 将int型转换为byte[] */
					inValue[i * 4 + 3] = (byte)(valuesToExchange[i] >> 24);
					inValue[i * 4 + 2] = (byte)(valuesToExchange[i] >> 16);
					inValue[i * 4 + 1] = (byte)(valuesToExchange[i] >> 8);
					inValue[i * 4 + 0] = (byte)(valuesToExchange[i] >> 0);
				}
				byte[] outValue = BitConverter.GetBytes(0);
				sock.IOControl(IOControlCode.KeepAliveValues, inValue, outValue);
				// A non-zero value in the output buffer, or any exception, is reported as false.
				if (BitConverter.ToInt32(outValue, 0) != 0) { isset = false; }
			}
			catch { isset = false; }

			return isset;
		}

		/// <summary>
		/// Class name passed to the method-enter log events of the response readers.
		/// </summary>
		private readonly string CLASSNAME = "OscarState";
		/// <summary>
		/// Measured in seconds, the same units as CommandTimeout. Capping each Poll slice at this
		/// value keeps the microsecond value within int range.
		/// </summary>
		const int SELECT_CHECK_OFFSET_TIME = 2000;  // select轮询间隔 
		/// <summary>
		/// Upper limit on resolved addresses for TryConnectParallel; above it, no connect attempt
		/// is made.
		/// </summary>
		const int MaxParallelIpAddresses = 64;
		/// <summary>
		/// Scoped to one reader pass: whatever RequireReadyForQuery was set to, it is true again
		/// once the pass is disposed.
		/// </summary>
		private class ContextResetter : IDisposable
		{
			private readonly OscarConnector _connector;

			public ContextResetter(OscarConnector connector)
			{
				_connector = connector;
			}

			public void Dispose()
			{
				_connector.RequireReadyForQuery = true;
			}
		}
		/// <summary>
		/// Message code bytes read from the server stream. Several names share a value: 70 for
		/// CancelRequest and FunctionCall, and 32 for CopyDataRows, PasswordPacket and SSLRequest.
		/// A switch can therefore list only one name per value. IO_ERROR is the -1 that ReadByte
		/// returns at end of stream.
		/// </summary>
		private enum BackEndMessageCode
        {
			IO_ERROR = -1,
			CopyData = 100,
			ImportHandlerData = 114,
			ImportData = 103,
			ImportDone = 99,
			DataRow = 68,
			BinaryRow = 66,
			BackendKeyData = 75,
			CancelRequest = 70,
			CompletedResponse = 67,
			CopyDataRows = 32,
			CopyInResponse = 71,
			CopyOutResponse = 72,
			CursorResponse = 80,
			EmptyQueryResponse = 73,
			ErrorResponse = 69,
			FunctionCall = 70,
			FunctionCallResponse = 86,
			NoticeResponse = 78,
			NotificationResponse = 65,
			ParameterStatus = 83,
			PasswordPacket = 32,
			ReadyForQuery = 90,
			RowDescription = 84,
			SSLRequest = 32,
			ParamInfoPacket = 112,
			ListenerResponse = 76,
			ParseComplete = 49,
			BindComplete = 50,
			PortalSuspended = 115,
			ParameterDescription = 116,
			NoData = 110,
			CloseComplete = 51,
			NewnetResponse = 161,
			EndianResponse = 79, //'O'
			QueryUniqueTag = 164,//'\244' 164
			NormalResultPacketTag = 163,//'\243' 163
			AuthenticationRequest = 82,
			CompressResultPacketTag = 162,//'\242' 162
			Newnet3Response = 177,
		}
	}
}
