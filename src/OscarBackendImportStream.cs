using System;
using System.IO;
using System.Threading;

namespace System.Data.OscarClient
{
	/// <summary>
	/// The stream an OscarImportHandler writes its rows into. Rows are kept in memory; once the
	/// finished rows reach SEND_THRESHOLD bytes the import is started on the connector (the handler's
	/// INSERT BULK text) and those rows are sent on a background thread while the program goes on
	/// adding rows. Flush sends the rest, ends the import and stores the count the server returns
	/// in AfecctedCounts; the next row written after that starts a new import.
	/// </summary>
	internal sealed class OscarBackendImportStream : Stream
	{
		private const string CLASSNAME = "OscarBackendImportStream";

		/// <summary>
		/// Finished rows are sent once this many bytes are buffered.
		/// </summary>
		private const int SEND_THRESHOLD = 1 << 20;

		private readonly OscarImportHandler _handler;

		private MemoryStream _rows = new MemoryStream();

		/// <summary>
		/// The end of the last finished row in _rows; bytes after it belong to a row still being
		/// written.
		/// </summary>
		private long _rowPosition;

		/// <summary>
		/// The connector an import has been started on, or null when none is running.
		/// </summary>
		private OscarConnector _importConnector;

		private OscarConnector.NotificationThreadBlock _notificationBlock;

		private Exception _sendException;

		private bool _disposed;

		internal OscarBackendImportStream(OscarImportHandler handler)
		{
			_handler = handler;
		}

		/// <summary>
		/// The rows imported by the last Flush.
		/// </summary>
		public int AfecctedCounts { get; private set; }

		/// <summary>
		/// The thread sending the last block of rows; null before the first block.
		/// </summary>
		public Thread BackEndDataThread { get; private set; }

		/// <summary>
		/// Bytes buffered and not sent yet, including a row still being written.
		/// </summary>
		public long DataSize => _rows.Length;

		/// <summary>
		/// Marks the end of a finished row. When enough finished rows are buffered, they are sent.
		/// </summary>
		public void SetRowPosition(long position)
		{
			_rowPosition = position;
			if (_rowPosition >= SEND_THRESHOLD)
				SendRowsInBackground();
		}

		#region Stream

		public override bool CanRead => false;

		public override bool CanSeek => false;

		public override bool CanWrite => !_disposed;

		public override long Length => DataSize;

		public override long Position
		{
			get => DataSize;
			set => throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckNotDisposed();
			_rows.Write(buffer, offset, count);
		}

		public override void WriteByte(byte value)
		{
			CheckNotDisposed();
			_rows.WriteByte(value);
		}

		/// <summary>
		/// Sends every finished row, ends the import and keeps the server's count in
		/// AfecctedCounts. With no row at all nothing goes to the server and the count is 0. The
		/// buffer is emptied even when the server refuses the rows.
		/// </summary>
		public override void Flush()
		{
			CheckNotDisposed();
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "Flush");
			WaitForSend();
			try
			{
				if (_importConnector == null && _rowPosition == 0)
				{
					AfecctedCounts = 0;
					return;
				}
				if (_importConnector == null)
					BeginImport();
				byte[] rows = TakeFinishedRows();
				if (rows.Length > 0)
					_importConnector.SendImportData(rows, 0, rows.Length);
				AfecctedCounts = EndImport();
			}
			finally
			{
				_rows.SetLength(0);
				_rowPosition = 0;
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// An import already started (rows sent in the background but no Flush) is ended so the
		/// connection can be used again; the rows sent so far are then imported.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !_disposed)
			{
				_disposed = true;
				try
				{
					BackEndDataThread?.Join();
					if (_importConnector != null)
						EndImport();
				}
				catch (Exception ex)
				{
					OscarLogger.LogError(ex, "Ending the import on dispose failed");
				}
				_rows.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// Starts the import (once) and hands the finished rows to a new background thread, after
		/// the previous one is done.
		/// </summary>
		private void SendRowsInBackground()
		{
			WaitForSend();
			if (_importConnector == null)
				BeginImport();
			byte[] rows = TakeFinishedRows();
			OscarConnector connector = _importConnector;
			BackEndDataThread = new Thread(() =>
			{
				try
				{
					connector.SendImportData(rows, 0, rows.Length);
				}
				catch (Exception ex)
				{
					_sendException = ex;
				}
			});
			BackEndDataThread.IsBackground = true;
			BackEndDataThread.Start();
		}

		/// <summary>
		/// Waits for the background send and rethrows what ended it. After a failed send the
		/// import is ended (the connection is left usable) and the buffered rows are dropped.
		/// </summary>
		private void WaitForSend()
		{
			BackEndDataThread?.Join();
			Exception ex = _sendException;
			if (ex == null)
				return;
			_sendException = null;
			_rows.SetLength(0);
			_rowPosition = 0;
			try
			{
				if (_importConnector != null)
					EndImport();
			}
			catch (Exception endEx)
			{
				OscarLogger.LogError(endEx, "Ending the import after a failed send failed");
			}
			throw ex is OscarException ? ex : new OscarException(ex.Message, ex);
		}

		/// <summary>
		/// Runs the handler's INSERT BULK on its connection and keeps the notification thread off
		/// the socket until the import ends. The connector answers a refused header by leaving
		/// InImportProcess false.
		/// </summary>
		private void BeginImport()
		{
			OscarConnector connector = _handler.InnerConnection.InnerConnector;
			string commandText = _handler.GetImportCommandText();
			OscarLogger.LogSQL(commandText);
			_notificationBlock = connector.BlockNotificationThread();
			connector.Mediator.ResetResponses();
			connector.BeginImport(commandText);
			if (!connector.InImportProcess)
			{
				ReleaseNotificationBlock();
				_rows.SetLength(0);
				_rowPosition = 0;
				throw new OscarException($"The server refused the import: {commandText}");
			}
			_importConnector = connector;
		}

		private int EndImport()
		{
			OscarConnector connector = _importConnector;
			_importConnector = null;
			try
			{
				return connector.EndImport();
			}
			finally
			{
				ReleaseNotificationBlock();
			}
		}

		private void ReleaseNotificationBlock()
		{
			_notificationBlock?.Dispose();
			_notificationBlock = null;
		}

		/// <summary>
		/// Returns the finished rows and keeps only the bytes after them in the buffer.
		/// </summary>
		private byte[] TakeFinishedRows()
		{
			byte[] all = _rows.ToArray();
			byte[] rows = new byte[_rowPosition];
			Array.Copy(all, 0, rows, 0, rows.Length);
			_rows.SetLength(0);
			_rows.Write(all, rows.Length, all.Length - rows.Length);
			_rowPosition = 0;
			return rows;
		}

		private void CheckNotDisposed()
		{
			if (_disposed)
				throw new ObjectDisposedException(CLASSNAME);
		}
	}
}
