/*
 * Turns each column of a row into a CLR value chosen by that column's OscarDbType, then wraps it
 * with its type info in a ResultsetData. The binary path decodes numbers, booleans, binary data,
 * dates, times and intervals directly. Every other type falls back to the text decoder. CLOB and
 * BLOB columns are then replaced by the object that LargeObjectManager.CreateByLocator builds from
 * the locator text.
 */
using System.Globalization;
using System.IO;

namespace System.Data.OscarClient
{
	/// <summary>
	/// Reads one DataRow (text values) or BinaryRow (TypeConverterV2 encodings) whole: per column
	/// an Int32 length, -1 for NULL, then the value bytes. The row is decoded at once, so the
	/// stream is left at the next message whatever the caller reads.
	/// </summary>
	internal sealed class StringRowReader
	{

		/// <summary>
		/// The stream must sit at the first column's length. Exactly rowDescription.NumFields
		/// length-and-bytes pairs are read, in column order, so the description must match the row
		/// that was sent.
		/// </summary>
		public StringRowReader(OscarRowDescription rowDescription, Stream stream, OscarConnector connector, bool isBinary)
		{
			var converter = new TypeConverterV2(connector.Encodings);
			Values = new ResultsetData[rowDescription.NumFields];
			for (int i = 0; i < Values.Length; i++)
			{
				OscarBackendTypeInfo typeInfo = rowDescription[i].TypeInfo;
				// Any negative length, not only -1, leaves the value as DBNull. A length of 0
				// reads no bytes and decodes the empty text.
				int length = OscarUtil.ReadInt32(stream);
				object value = DBNull.Value;
				if (length >= 0)
				{
					byte[] bytes = OscarUtil.ReadBytes(stream, length);
					// For CLOB and BLOB neither decoder has a case, so both return the text
					// unchanged. That text is the string the locator cast below relies on.
					value = isBinary ? DecodeBinary(bytes, typeInfo, converter) : DecodeText(converter.ConvertBytestoString(bytes), typeInfo);
					// CLOB and BLOB values come as locator text (SET DISPLAY_LOBLOCATOR = TRUE).
					if (typeInfo?.OscarDbType == OscarDbType.Clob || typeInfo?.OscarDbType == OscarDbType.Blob)
						value = new LargeObjectManager(connector.OuterConnection, typeInfo.OscarDbType == OscarDbType.Clob ? OscarLobType.CLOB_FUNC : OscarLobType.BLOB_FUNC).CreateByLocator((string)value);
				}
				// typeInfo is null when the column's OID is unknown. In that case both decoders
				// take their default branch and the value stays a string.
				Values[i] = new ResultsetData(value, typeInfo, connector.Encodings);
			}
		}

		internal ResultsetData[] Values { get; }

		/// <summary>
		/// An interval payload of exactly 5 bytes is read as a plain interval; any other length is
		/// read as day-to-second. Numeric, TimestampTZ, character, bit and unknown types have no
		/// binary case and go through DecodeText.
		/// </summary>
		private static object DecodeBinary(byte[] bytes, OscarBackendTypeInfo typeInfo, TypeConverterV2 converter)
		{
			switch (typeInfo?.OscarDbType)
			{
				case OscarDbType.Boolean: return TypeConverterV2.ConvertBytesToBool(bytes);
				case OscarDbType.SmallInt: return (short)TypeConverterV2.ConvertBytesToLong(bytes);
				case OscarDbType.TinyInt:
				case OscarDbType.Integer: return (int)TypeConverterV2.ConvertBytesToLong(bytes);
				case OscarDbType.BigInt: return TypeConverterV2.ConvertBytesToLong(bytes);
				case OscarDbType.Real: return (float)TypeConverterV2.ConvertBytesToDouble(bytes);
				case OscarDbType.Double: return TypeConverterV2.ConvertBytesToDouble(bytes);
				case OscarDbType.Bytea:
				case OscarDbType.Binary:
				case OscarDbType.VarBinary: return bytes;
				case OscarDbType.Date: return TypeConverterV2.convertBytesToDateTime(bytes);
				case OscarDbType.Time: return TypeConverterV2.convertBytesToTime(bytes);
				case OscarDbType.TimeStamp: return TypeConverterV2.convertBytesToTimeStamp(bytes);
				case OscarDbType.TimeTZ: return TypeConverterV2.convertBytesToTimeTZ(bytes);
				case OscarDbType.Interval: return bytes.Length == 5 ? TypeConverterV2.ConvertBytesToInterval(ref bytes) : TypeConverterV2.ConvertBytesToIntervaldts(ref bytes);
				case OscarDbType.Intervalytm: return TypeConverterV2.ConvertBytesToIntervalytm(ref bytes);
				case OscarDbType.Intervaldts: return TypeConverterV2.ConvertBytesToIntervaldts(ref bytes);
				default: return DecodeText(converter.ConvertBytestoString(bytes), typeInfo);
			}
		}

		/// <summary>
		/// Every parse uses the invariant culture, so results do not depend on the machine's
		/// regional settings.
		/// </summary>
		private static object DecodeText(string text, OscarBackendTypeInfo typeInfo)
		{
			var culture = CultureInfo.InvariantCulture;
			switch (typeInfo?.OscarDbType)
			{
				// Only "t", "1" or "true" in any case give true; "f", "0" and the empty string all
				// give false.
				case OscarDbType.Boolean: return text == "t" || text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
				case OscarDbType.SmallInt: return short.Parse(text, culture);
				case OscarDbType.TinyInt:
				case OscarDbType.Integer: return int.Parse(text, culture);
				case OscarDbType.BigInt: return long.Parse(text, culture);
				case OscarDbType.Real: return float.Parse(text, culture);
				case OscarDbType.Double: return double.Parse(text, culture);
				// NumberStyles.Float accepts an exponent, so "1.5E3" gives 1500m.
				case OscarDbType.Numeric: return decimal.Parse(text, NumberStyles.Float, culture);
				case OscarDbType.Bytea:
				case OscarDbType.Binary:
				// A leading backslash-x is skipped, so "\x0aff" gives {0x0A, 0xFF}.
				case OscarDbType.VarBinary: return OscarUtil.HexString2ByteArray(text, text.StartsWith("\\x") ? 2 : 0);
				case OscarDbType.Date:
				case OscarDbType.TimeStamp: return DateTime.Parse(text, culture);
				// "01:00:00" parses to 36,000,000,000 ticks, and those ticks become the OscarTime.
				case OscarDbType.Time: return new OscarTime(TimeSpan.Parse(text, culture).Ticks);
				// TimeTZ, Interval and Bit have no text case and come back as strings.
				case OscarDbType.TimestampTZ: return DateTimeOffset.Parse(text, culture);
				// The protocol sends an empty string as a single NUL character.
				default: return text == "\0" ? string.Empty : text;
			}
		}
	}
}
