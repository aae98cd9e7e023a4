/*
 * Decodes the server's command-completion message into a statement kind, an optional affected-row
 * count and, for inserts, an optional last inserted row id. The constructor reads the message from
 * the stream at once. Protocol V2 and above use a byte layout; older protocols use
 * whitespace-separated text. The connector's NewSendString flag decides whether the payload is
 * read with a length prefix.
 */
using System.IO;

namespace System.Data.OscarClient
{
	internal class CompletedResponse : IServerResponseObject
	{
		private readonly int? _rowsAffected;

		private readonly long? _lastInsertedROWID;

		private QueryType queryType;

		internal QueryType QueryType => queryType;

		public CompletedResponse(Stream stream, OscarConnector innerConnector)
		{
			if (innerConnector.ProtocolVersion >= ProtocolVersion.PROTOCOL_V2)
			{
				byte[] array;
				if (innerConnector.NewSendString)
				{
					int count = OscarUtil.ReadByte(stream);
					array = OscarUtil.ReadBytes(stream, count);
				}
				else
				{
					array = OscarUtil.ReadByteArray(stream);
				}
				// A payload of zero or one byte carries no code, so queryType, the count and the
				// row id keep their defaults.
				if (array.Length <= 1)
				{
					return;
				}
				// The status code is the run of bytes before the first space (0x20). If there is
				// no space, num is -1, the loop below does not run, text stays empty and the
				// default case marks the result INVALID.
				int num = getFirstBlankPosition(array, 0);
				string text = string.Empty;
				for (int i = 0; i <= num - 1; i++)
				{
					// Each byte becomes a digit by subtracting 48 ('0'), and the digits are
					// appended as numbers, so the bytes '2','5' give "25".
					text += array[i] - 48;
				}
				try
				{
					switch (text)
					{
					case "30":
						queryType = QueryType.OTHERS;
						return;
					case "31":
					case "32":
						queryType = QueryType.OTHERS;
						return;
					case "33":
						queryType = QueryType.OTHERS;
						return;
					case "20":
						queryType = QueryType.DELETE;
						_rowsAffected = (int)TypeConverterV2.convertByteToRowid(array, num + 1);
						return;
					case "25":
						queryType = QueryType.UPDATE;
						_rowsAffected = (int)TypeConverterV2.convertByteToRowid(array, num + 1);
						return;
					// The insert layout has the count after the first space and the row id after
					// the second space, which is found by searching from num + 1.
					case "21":
					{
						queryType = QueryType.INSERT;
						int firstBlankPosition = getFirstBlankPosition(array, num + 1);
						_rowsAffected = (int)TypeConverterV2.convertByteToRowid(array, num + 1);
						_lastInsertedROWID = TypeConverterV2.convertByteToRowid(array, firstBlankPosition + 1);
						return;
					}
					case "IB":
						queryType = QueryType.INSERT_BULK;
						return;
					default:
						queryType = QueryType.INVALID;
						return;
					}
				}
				catch (FormatException)
				{
					// A FormatException keeps the statement kind already set but clears the
					// affected-row count.
					_rowsAffected = null;
				}
			}
			else
			{
				string[] array2;
				if (innerConnector.NewSendString)
				{
					// Split() with no arguments splits on any whitespace, so "21 1 1005" yields
					// code "21", count "1" and row id "1005".
					array2 = OscarUtil.ReadStringByLen(stream, innerConnector.Encodings).Split();
				}
				else
				{
					array2 = OscarUtil.ReadString(stream, innerConnector.Encodings).Split();
				}
				if (array2.Length <= 1)
				{
					return;
				}
				try
				{
					switch (array2[0])
					{
					case "30":
						queryType = QueryType.OTHERS;
						return;
					case "31":
					case "32":
						queryType = QueryType.OTHERS;
						return;
					case "33":
						queryType = QueryType.OTHERS;
						return;
					case "20":
						queryType = QueryType.DELETE;
						_rowsAffected = int.Parse(array2[1]);
						return;
					case "25":
						queryType = QueryType.UPDATE;
						_rowsAffected = int.Parse(array2[1]);
						return;
					case "21":
						queryType = QueryType.INSERT;
						_rowsAffected = int.Parse(array2[1]);
						_lastInsertedROWID = long.Parse(array2[2]);
						return;
					case "IB":
						queryType = QueryType.INSERT_BULK;
						_rowsAffected = int.Parse(array2[1]);
						return;
					default:
						queryType = QueryType.INVALID;
						return;
					}
				}
				catch (FormatException)
				{
					_rowsAffected = null;
				}
			}
		}

		/// <summary>
		/// Returns the index of the first space byte at or after offset, or -1 when value is null,
		/// offset is past the end or no space follows.
		/// </summary>
		private int getFirstBlankPosition(byte[] value, int offset)
		{
			if (value == null || offset >= value.Length)
			{
				return -1;
			}
			for (int i = offset; i < value.Length; i++)
			{
				if (value[i] == 32)
				{
					return i;
				}
			}
			return -1;
		}

		public long? LastInsertedOID => _lastInsertedROWID;

		public int? RowsAffected => _rowsAffected;
	}
}
