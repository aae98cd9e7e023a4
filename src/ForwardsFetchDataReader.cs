/*
 * Reads a query's result forward in batches of the command's FetchSize rows, wrapping one
 * CachingDataReader per batch and replacing it when it runs dry. Under protocol V1, or when the
 * command is a cursor, batches come from FETCH FORWARD on a cursor; for V1 non-cursor commands
 * that cursor is first declared and opened under a generated name. Otherwise the query plan
 * command is re-sent with the bind values, and after the first batch also with the saved QueryId.
 * Open must run before Read. Close ends the cursor or fetch-more stream, disposes the batch reader
 * and raises the closed event once.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace System.Data.OscarClient
{
	public class ForwardsFetchDataReader : OscarDataReader
	{
		/// <summary>
		/// Set by OpenCursor; the V1 branch of CloseCursor closes it and resets it to null.
		/// </summary>
		private string m_CursorName;

		/// <summary>
		/// Parameter text for OPEN ... USING, built only under protocol V1.
		/// </summary>
		private readonly string m_CursorParamsStr;

		private string m_FetchNextSql;

		private readonly int m_FetchSize;

		private readonly string m_QueryPlanCommand;

		/// <summary>
		/// Bind values and their types, filled only for protocols after V1 and passed with every
		/// re-sent query plan command.
		/// </summary>
		private object[] m_binds;

		private int[] m_binds_type;

		/// <summary>
		/// Holds only the current batch; FetchNext disposes it before loading the next one.
		/// </summary>
		private CachingDataReader InnerCachingReader;

		private bool _disposed;

		internal override long? LastInsertedOid => InnerCachingReader.LastInsertedOid;

		internal override OscarRowDescription CurrentRowDescription
		{
			get
			{
				return InnerCachingReader.CurrentRowDescription;
			}
			set
			{
				InnerCachingReader.CurrentRowDescription = value;
			}
		}

		/// <summary>
		/// V1 inlines parameters as a string for the OPEN statement, while later protocols keep
		/// separate bind arrays.
		/// </summary>
		internal ForwardsFetchDataReader(OscarCommand command, CommandBehavior behavior)
			: base(command, behavior)
		{
			m_FetchSize = command.FetchSize;
			if (InnerConnector.ProtocolVersion == ProtocolVersion.PROTOCOL_V1)
			{
				m_CursorParamsStr = command.CreateExecParamString();
			}
			else
			{
				GetParamInfoListV2(command);
			}
			m_QueryPlanCommand = command.GetCursorCommand();
		}

		private void GetParamInfoListV2(OscarCommand command)
		{
			command.GetParamInfoListV2(command);
			m_binds = command.BindValues;
			m_binds_type = command.BindTypes;
		}

		internal void Open()
		{
			// OpenCursor must run before FetchNext on these paths because it sets m_FetchNextSql.
			// After the first batch, the connector's QueryId and row description are saved for
			// later fetch-more requests.
			if (InnerConnector.ProtocolVersion == ProtocolVersion.PROTOCOL_V1 || DbCommand.IsCursor)
			{
				OpenCursor();
			}
			FetchNext();
			QueryId = InnerConnector.QueryId;
			CurrentRowDescription = InnerConnector.LastRequest.RowDescription;
		}

		/// <summary>
		/// Only one result set is exposed.
		/// </summary>
		public override bool NextResult()
		{
			return false;
		}

		private void CloseCursor()
		{
			if (InnerConnector.ProtocolVersion == ProtocolVersion.PROTOCOL_V1)
			{
				if (m_CursorName != null)
				{
					using (OscarCommand oscarCommand = new OscarCommand("CLOSE SILENTLY " + m_CursorName + ";DEALLOCATE SILENTLY " + m_CursorName, InnerConnector))
					{
						oscarCommand.ExecuteNonQuery();
					}
					OscarLogger.LogDebug("使用旧协议关闭一个游标,游标名称:{0},当前连接:NO.{1}", m_CursorName, InnerConnector.Id);
				}
				m_CursorName = null;
			}
			else if (!ReachedEnd && ReadCalled)
			{
				// Under newer protocols a read that started but did not reach the end is ended
				// with a fetch-more packet marked finished. Nothing is sent when the end was
				// reached or Read was never called.
				new OscarFetchMorePacket(QueryId, m_FetchSize, finished: true).WriteToStream(InnerConnector);
				InnerConnector.Stream.Flush();
				OscarLogger.LogDebug("使用新协议关闭一个游标,当前连接:NO.{0}", InnerConnector.Id);
			}
		}

		internal void OpenCursor()
		{
			if (!DbCommand.IsCursor)
			{
				m_CursorName = OscarConnector.GetNextCurserName();
				using (OscarCommand oscarCommand = new OscarCommand("DECLARE " + m_CursorName + " CURSOR FOR " + m_QueryPlanCommand + ";", InnerConnector))
				{
					oscarCommand.ExecuteBlind();
				}
				using OscarCommand oscarCommand2 = new OscarCommand(StringExtensions.IsNullOrWhiteSpace(m_CursorParamsStr) ? ("OPEN " + m_CursorName + ";") : ("OPEN " + m_CursorName + " USING " + m_CursorParamsStr + ";"), InnerConnector);
				oscarCommand2.ExecuteBlind();
			}
			else
			{
				// For a cursor command the command text itself is the cursor name, wrapped in
				// double quotes as an identifier.
				m_CursorName = "\"" + DbCommand.CommandText + "\"";
			}
			// With FetchSize 100 and a cursor named c1 this gives "FETCH FORWARD 100 FROM c1".
			m_FetchNextSql = $"FETCH FORWARD {m_FetchSize} FROM {m_CursorName}";
		}

		internal void FetchNext()
		{
			using OscarCommand oscarCommand = new OscarCommand((InnerConnector.ProtocolVersion == ProtocolVersion.PROTOCOL_V1 || DbCommand.IsCursor) ? m_FetchNextSql : m_QueryPlanCommand, InnerConnector);
			// The previous batch reader is disposed before the next one is created, so only one
			// batch is held at a time.
			if (InnerCachingReader != null)
			{
				InnerCachingReader.DisposeReader();
				InnerCachingReader = null;
			}
			if (InnerConnector.ProtocolVersion > ProtocolVersion.PROTOCOL_V1)
			{
				InnerCachingReader = oscarCommand.GetCachingDataReader(Behavior, m_binds, m_binds_type, null);
				if (!StringExtensions.IsNullOrWhiteSpace(oscarCommand.QueryPlanName))
				{
					DbCommand.PlanName = oscarCommand.QueryPlanName;
				}
			}
			else
			{
				InnerCachingReader = oscarCommand.GetCachingDataReader(Behavior);
			}
		}

		/// <summary>
		/// Fetch-more form for newer protocols: the same query plan command is sent with the saved
		/// queryId, so the request refers to the query opened by the first fetch.
		/// </summary>
		internal void FetchNext(byte[] queryId)
		{
			using OscarCommand oscarCommand = new OscarCommand(m_QueryPlanCommand, InnerConnector);
			if (InnerCachingReader != null)
			{
				InnerCachingReader.DisposeReader();
				InnerCachingReader = null;
			}
			InnerCachingReader = oscarCommand.GetCachingDataReader(Behavior, m_binds, m_binds_type, queryId);
			if (!StringExtensions.IsNullOrWhiteSpace(oscarCommand.QueryPlanName))
			{
				DbCommand.PlanName = oscarCommand.QueryPlanName;
			}
		}

		internal override ResultsetData GetValueInternal(int index)
		{
			return InnerCachingReader.GetValueInternal(index);
		}

		internal override void CheckHaveRow()
		{
			InnerCachingReader.CheckHaveRow();
		}

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			return InnerCachingReader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			return InnerCachingReader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override object GetValue(int ordinal)
		{
			return InnerCachingReader.GetValue(ordinal);
		}

		public override bool HasRows
		{
			get
			{
				// When the current batch is empty, this fetches the next batch, which disposes and
				// replaces the current reader.
				if (InnerCachingReader != null)
				{
					if (InnerCachingReader.HasRows)
					{
						return true;
					}
					FetchNext();
					return InnerCachingReader != null && InnerCachingReader.HasRows;
				}
				return false;
			}
		}

		public override bool IsDBNull(int ordinal)
		{
			return InnerCachingReader.IsDBNull(ordinal);
		}

		public override bool Read()
		{
			ReadCalled = true;
			if (InnerCachingReader == null)
			{
				throw new NullReferenceException("ResetSets CacheReader is null.");
			}
			bool num = InnerCachingReader.Read();
			// A batch with fewer rows than FetchSize is the last one; for example, 37 rows with
			// FetchSize 100 sets ReachedEnd.
			if (m_FetchSize > InnerCachingReader.RowCount)
			{
				ReachedEnd = true;
			}
			if (!num)
			{
				OscarLogger.LogDebug("缓存CachingReader中没有更多结果集, {0}更多结果数据, 当前连接NO.{1}", ReachedEnd ? "没有" : "还有", InnerConnector?.Id ?? 0);
				// A short batch that is used up ends reading, while a full batch means more rows
				// may follow, so another batch is fetched. If exactly FetchSize rows remained, the
				// extra fetch returns an empty batch, which sets ReachedEnd and makes the Read
				// below return false.
				if (InnerCachingReader.RowCount < m_FetchSize)
				{
					InnerConnector?.OuterConnection?.BenchmarkWatch?.Mark(SqlStrings.LogDbReaderParseCompleted("ForwardsFetchDataReader", InnerConnector?.Id ?? 0));
					DbCommand?.BenchmarkWatch?.Mark(SqlStrings.LogDbReaderParseCompleted("ForwardsFetchDataReader", InnerConnector?.Id ?? 0));
					return false;
				}
				if (InnerConnector.ProtocolVersion == ProtocolVersion.PROTOCOL_V1 || DbCommand.IsCursor)
				{
					FetchNext();
				}
				else
				{
					// The saved row description and QueryId are written back to the connector so
					// it describes this reader's query when the next batch is parsed.
					InnerConnector.LastRequest.RowDescription = CurrentRowDescription;
					InnerConnector.QueryId = QueryId;
					FetchNext(QueryId);
				}
				if (InnerCachingReader != null)
				{
					if (m_FetchSize > InnerCachingReader.RowCount)
					{
						ReachedEnd = true;
					}
					OscarLogger.LogDebug("从后台接收到数据结果集, {0}更多结果数据, 当前连接NO.{1}", ReachedEnd ? "没有" : "还有", InnerConnector?.Id ?? 0);
					if (ReachedEnd)
					{
						InnerConnector?.OuterConnection?.BenchmarkWatch?.Mark(SqlStrings.LogDbReaderParseCompleted("ForwardsFetchDataReader", InnerConnector?.Id ?? 0));
						DbCommand?.BenchmarkWatch?.Mark(SqlStrings.LogDbReaderParseCompleted("ForwardsFetchDataReader", InnerConnector?.Id ?? 0));
					}
					return InnerCachingReader.Read();
				}
				OscarLogger.LogDebug("Fetch More 协议可能被关闭, CachingReader 是空, 当前连接NO.{0}", InnerConnector?.Id ?? 0);
				InnerConnector?.OuterConnection?.BenchmarkWatch?.Mark($"Fetch More 协议可能被关闭, CachingReader 是空, 当前连接NO.{InnerConnector?.Id ?? 0}");
				DbCommand?.BenchmarkWatch?.Mark($"Fetch More 协议可能被关闭, CachingReader 是空, 当前连接NO.{InnerConnector?.Id ?? 0}");
				return false;
			}
			return num;
		}

		public override int RecordsAffected => InnerCachingReader.RecordsAffected;

		public override void Close()
		{
			// Close runs only once; the same flag also keeps Dispose from closing again.
			if (_disposed)
			{
				return;
			}
			_disposed = true;
			try
			{
				CloseCursor();
				InnerCachingReader?.DisposeReader();
				InnerCachingReader = null;
				base.Close();
				CloseConnection();
			}
			finally
			{
				// The closed event is raised even if closing the cursor or the connection throws.
				SendClosedEvent();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}
			if (disposing)
			{
				Close();
			}
			else
			{
				// When disposing is false, only references are dropped and no cursor close is
				// sent.
				_disposed = true;
				m_binds = null;
				m_binds_type = null;
				InnerCachingReader = null;
			}
			base.Dispose(disposing);
		}
	}
}
