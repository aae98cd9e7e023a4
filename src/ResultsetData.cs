/*
 * Wraps one column value taken from a result row and turns it into the CLR or Oscar type a data
 * reader asks for. The raw value sits in DataObject next to its backend type info. The Object
 * getter picks a typed getter from the column's OscarDbType. Each typed getter tests the raw
 * value's runtime type in turn and either converts it or throws InvalidCastException, with null
 * and DBNull rejected first by ThrowIfNull. GetChars and GetBytes copy a value out in chunks and
 * keep a per-value read position; when the owning reader's Behavior includes SequentialAccess,
 * that position blocks reads that go back before it. InnerDataReader has to be set before those
 * chunked reads consult the reader's behavior.
 */
using System;
using System.Text;
using System.Data;

namespace System.Data.OscarClient
{
    /// <summary>
    /// Holds a single value and its read state for one column of the current row. The getters do
    /// not cache, so each call converts DataObject again, and for LOB values the Object and String
    /// getters dispose the LOB after reading it.
    /// </summary>
    internal class ResultsetData
    {
        /// <summary>
        /// Position just past the last chunk copied by GetChars or GetBytes, starting at 0 for each
        /// instance. Under SequentialAccess it is compared with the requested offset to refuse
        /// backward reads, and without SequentialAccess GetBytes subtracts it when reporting the
        /// remaining length.
        /// </summary>
        private long CurrentReadOffset = 0;

        /// <summary>
        /// Raw value as handed to the constructor. Null and DBNull both count as SQL NULL in
        /// IsDbNull; otherwise it may be a primitive, a string, a byte array, an Oscar date or time
        /// type, or an OscarLob.
        /// </summary>
        internal object DataObject { get; private set; }
        /// <summary>
        /// 查询结果的数据类型
        /// </summary>
        internal OscarBackendTypeInfo TypeInfo { get; private set; }

        /// <summary>
        /// Owning reader, assigned after construction. IsCommandBehavior reads its Behavior, so
        /// GetBytes and the buffer-filling path of GetChars need it set.
        /// </summary>
        internal OscarDataReader InnerDataReader { get; set; }


        /// <summary>
        /// Supplies the backend text encoding, used only when GetBytes copies a string value as
        /// bytes.
        /// </summary>
        private Encodings Encodings { get; }

        /// <summary>
        /// Stores the three arguments without checking them; TypeInfo may be null, which Object
        /// handles by falling back to the String getter.
        /// </summary>
        public ResultsetData(object dataObject, OscarBackendTypeInfo typeInfo, Encodings encodings)
        {
            DataObject = dataObject;
            TypeInfo = typeInfo;
            this.Encodings = encodings;
        }

        /// <summary>
        /// Returns the value boxed in the type chosen by the column's OscarDbType. NULL is handled
        /// first, and a null TypeInfo with a non-null value returns early, so the switch only runs
        /// with TypeInfo set. Some mappings are not one-to-one: TinyInt comes back as Int32, Date
        /// as DateTime through the TimeStamp getter, and unlisted types as the raw DataObject.
        /// </summary>
        public object Object
        {
            get
            {
                if (IsDbNull) return DBNull.Value;
                if (TypeInfo == null)
                {
                    if (DataObject != null)
                        return String;
                }

                switch (TypeInfo.OscarDbType)
                {
                    case OscarDbType.Char:
                    case OscarDbType.Text:
                    case OscarDbType.VarChar:
                    case OscarDbType.Clob:
                        {
                            return String;
                        }
                    // The whole BLOB is copied into one array sized by DataLength, and the LOB is
                    // then disposed. A value that is not an OscarLob yields null here rather than
                    // DBNull.Value.
                    case OscarDbType.Blob:
                        if (this.Lob != null)
                        {
                            long fieldLength = this.Lob.DataLength;
                            var buffer = new byte[fieldLength];
                            this.Lob.Read(buffer, fieldLength);
                            this.Lob.Dispose();
                            return buffer;
                        }
                        else
                        {
                            return null;
                        }
                    // Binary types are returned as stored; both the byte[] branch and the fallback
                    // return DataObject itself, so the caller gets the same array, not a copy.
                    case OscarDbType.Bytea:
                    case OscarDbType.VarBinary:
                    case OscarDbType.Binary:
                       
                           
                            {
                                if (DataObject is byte[] bytes)
                                {
                                    return bytes;
                                }
                                else
                                {
                                    return DataObject;
                                }
                                
                            }
                    case OscarDbType.Numeric:
                    case OscarDbType.Decimal:
                        return (Decimal);
                    case OscarDbType.Real:
                    case OscarDbType.LPFloat:
                        return (Single);
                    case OscarDbType.Double:
                    case OscarDbType.HPFloat:
                        return (Double);
                    // Date columns are read through the TimeStamp getter rather than Date, and the
                    // result is handed back as DateTime.
                    case OscarDbType.Date:
                        return ((DateTime)TimeStamp);
                    // The casts to TimeSpan and DateTimeOffset go through explicit conversions on
                    // OscarTime and OscarTimeTZ.
                    case OscarDbType.Time:
                        return ((TimeSpan)Time);
                    case OscarDbType.TimeTZ:
                        return ((DateTimeOffset)TimeTZ);
                    case OscarDbType.TimeStamp:
                        return ((DateTime)TimeStamp);
                    // A plain DateTime becomes a DateTimeOffset whose offset follows its Kind:
                    // zero for Utc, the local offset otherwise. An OscarTimeStamp gets the
                    // machine's UTC offset at the moment of the call, so the same stored value can
                    // map to different offsets on either side of a daylight-saving change.
                    // OscarTimeStampTZ values pass through unchanged.
                    case OscarDbType.TimestampTZ:
                        {
                            switch (DataObject)
                            {
                                case DateTime dt: return new DateTimeOffset(dt);
                                case DateTimeOffset dtoffset: return dtoffset;
                                case OscarTimeStamp stamp: return new DateTimeOffset(stamp.Ticks, DateTimeOffset.Now.Offset);
                                case OscarTimeStampTZ stampyz: return stampyz;
                                default: return DataObject;
                            }
                        }

                    // Interval values are returned as they are when already TimeSpan or
                    // OscarInterval, and as the raw value otherwise; no conversion is attempted.
                    case OscarDbType.Interval:
                    case OscarDbType.Intervalytm:
                    case OscarDbType.Intervaldts:
                        {
                            switch (DataObject)
                            {
                                case TimeSpan ts: return ts;
                                case OscarInterval interval: return interval;
                                default: return DataObject;
                            }
                        }

                    // TinyInt is widened through the Int32 getter, not Byte, so a raw 200 comes
                    // back as Int32 200.
                    case OscarDbType.TinyInt: return (Int32);
                    case OscarDbType.SmallInt: return (Int16);
                    case OscarDbType.Integer: return (Int32);
                    case OscarDbType.BigInt: return (Int64);
                    default: return DataObject;
                }
            }
        }

        /// <summary>
        /// Returns DataObject as an OscarLob, or null for any other value, NULL included.
        /// </summary>
        internal OscarLob Lob
        {
            get
            {
                OscarLob lobObject = (DataObject as OscarLob);
                if (lobObject != null)
                {
                    return lobObject;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Text form of the value. DBNull yields null, unlike Object, which yields DBNull.Value. A
        /// bool gives "True" or "False". A LOB is read in full only when the column type is Clob,
        /// and is disposed afterwards. Anything else falls back to ToString.
        /// </summary>
        public string String
        {
            get
            {
                if (DataObject is DBNull) return null;
                object objStr = DataObject;
                if (objStr is string str)
                    return str;
                else if (objStr is bool value)
                    return value == true ? bool.TrueString : bool.FalseString;
                else if (objStr is OscarLob object_inner && this.TypeInfo.OscarDbType == OscarDbType.Clob)
                {
                    string s = object_inner.Read();
                    object_inner.Dispose();
                    return s;
                }

                else
                    return this.DataObject.ToString();

            }
        }

        /// <summary>
        /// Accepts a Byte as it is, and narrows Int32, Int16 and Int64 only after a range check:
        /// 255 converts, but 256 or -1 drops through to the InvalidCastException. An sbyte goes
        /// through Convert.ToByte, which throws OverflowException for negative values instead.
        /// </summary>
        public Byte Byte
        {
            get
            {
                ThrowIfNull();
                if (DataObject is Byte) return (Byte)DataObject;
                if (DataObject is Int32)
                {
                    if ((Int32)DataObject <= Byte.MaxValue && (Int32)DataObject >= Byte.MinValue)
                        return (byte)(Int32)DataObject;
                }
                if (DataObject is Int16)
                {
                    if ((Int16)DataObject <= Byte.MaxValue && (Int16)DataObject >= Byte.MinValue)
                        return (byte)(Int16)DataObject;
                }
                if (DataObject is Int64)
                {
                    if ((Int64)DataObject <= Byte.MaxValue && (Int64)DataObject >= Byte.MinValue)
                        return (byte)(Int64)DataObject;
                }
                if (DataObject is sbyte)
                    return Convert.ToByte(DataObject);
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向byte类型进行转换失败");
            }
        }

        /// <summary>
        /// Integers of every width are narrowed by explicit casts. In the default unchecked context
        /// an out-of-range value wraps instead of failing, so int 70000 becomes 4464 (70000 -
        /// 65536). Float, double and decimal are not accepted and end in InvalidCastException.
        /// </summary>
        public Int16 Int16
        {
            get
            {
                ThrowIfNull();
                if (DataObject is byte) return (Byte)DataObject;
                if (DataObject is sbyte) return (sbyte)DataObject;
                if (DataObject is Int16) return (Int16)DataObject;
                if (DataObject is ushort) return (Int16)(ushort)DataObject;
                if (DataObject is uint) return (Int16)(uint)DataObject;
                if (DataObject is int) return (Int16)(int)DataObject;
                if (DataObject is Int64) return (Int16)(Int64)DataObject;
                if (DataObject is ulong) return (Int16)(ulong)DataObject;
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向Int16类型进行转换失败.");
            }
        }

        /// <summary>
        /// Narrower integers widen directly. Wider, unsigned and non-integral values go through
        /// Convert.ToInt32, which throws OverflowException when out of range (uint 3000000000, for
        /// example). Fractions are rounded to the nearest even integer, so 2.5 gives 2 and 3.5
        /// gives 4.
        /// </summary>
        public Int32 Int32
        {
            get
            {
                ThrowIfNull();
                if (DataObject is byte) return (Byte)DataObject;
                if (DataObject is sbyte) return (sbyte)DataObject;
                if (DataObject is Int16) return (Int16)DataObject;
                if (DataObject is ushort) return (ushort)DataObject;
                if (DataObject is int) return (Int32)(int)DataObject;
                if (DataObject is uint) return Convert.ToInt32((uint)DataObject);
                if (DataObject is long) return Convert.ToInt32((long)DataObject);
                if (DataObject is ulong) return Convert.ToInt32((ulong)DataObject);
                if (DataObject is float) return Convert.ToInt32((float)DataObject);
                if (DataObject is double) return Convert.ToInt32((double)DataObject);
                if (DataObject is decimal) return Convert.ToInt32((decimal)DataObject);
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向Int32类型进行转换失败.");
            }
        }

        /// <summary>
        /// Follows the Int32 getter one size up: every integer type except ulong widens directly. A
        /// ulong above Int64.MaxValue, or an out-of-range float, double or decimal, makes Convert
        /// throw OverflowException, and fractions round half to even.
        /// </summary>
        public Int64 Int64
        {
            get
            {
                ThrowIfNull();
                if (DataObject is byte) return (Byte)DataObject;
                if (DataObject is sbyte) return (sbyte)DataObject;
                if (DataObject is Int16) return (Int16)DataObject;
                if (DataObject is ushort) return (ushort)DataObject;
                if (DataObject is int) return (int)DataObject;
                if (DataObject is uint) return (uint)DataObject;
                if (DataObject is Int64) return (Int64)(Int64)DataObject;
                if (DataObject is ulong) return Convert.ToInt64((ulong)DataObject);
                if (DataObject is float) return Convert.ToInt64((float)DataObject);
                if (DataObject is double) return Convert.ToInt64((double)DataObject);
                if (DataObject is decimal) return Convert.ToInt64((decimal)DataObject);
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向Int64类型进行转换失败.");
            }
        }

        /// <summary>
        /// Any integer type counts as true only when strictly greater than zero, so -1 gives false;
        /// Convert.ToDecimal lets one comparison cover signed and unsigned widths. Chars and
        /// strings are accepted only for Bit columns, where exactly '1' or "1" is true and any
        /// other text is false.
        /// </summary>
        public bool Boolean
        {
            get
            {
                ThrowIfNull();
                if (DataObject is bool) return (bool)DataObject;
                if (DataObject is byte || DataObject is sbyte || DataObject is short || DataObject is ushort || DataObject is int || DataObject is uint || DataObject is long || DataObject is ulong)
                    return Convert.ToDecimal(DataObject) > 0;
                if (DataObject is char && this.TypeInfo.OscarDbType == OscarDbType.Bit)
                    return ((char)DataObject) == '1';
                if (DataObject is string && this.TypeInfo.OscarDbType == OscarDbType.Bit)
                    return ((string)DataObject) == "1";
                
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向Boolean类型进行转换失败.");
            }
        }

        /// <summary>
        /// Converts each numeric type to float, rounding values that need more precision than float
        /// keeps: int 16777217 becomes 16777216. Non-numeric values throw InvalidCastException.
        /// </summary>
        public Single Single
        {
            get
            {
                ThrowIfNull();
                if (DataObject is float) return (float)DataObject;
                if (DataObject is double) return Convert.ToSingle((double)DataObject);
                if (DataObject is decimal) return Convert.ToSingle((decimal)DataObject);
                if (DataObject is byte) return Convert.ToSingle((byte)DataObject);
                if (DataObject is sbyte) return Convert.ToSingle((sbyte)DataObject);
                if (DataObject is short) return Convert.ToSingle((short)DataObject);
                if (DataObject is ushort) return Convert.ToSingle((ushort)DataObject);
                if (DataObject is int) return Convert.ToSingle((int)DataObject);
                if (DataObject is uint) return Convert.ToSingle((uint)DataObject);
                if (DataObject is long) return Convert.ToSingle((long)DataObject);
                if (DataObject is ulong) return Convert.ToSingle((ulong)DataObject);
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向Single类型进行转换失败");

            }
        }

        /// <summary>
        /// Widens each numeric type to double. Long and ulong values beyond 2^53 can lose low
        /// digits, so long 9007199254740993 reads as 9007199254740992.
        /// </summary>
        public Double Double
        {
            get
            {
                ThrowIfNull();
                if (DataObject is float) return Convert.ToDouble((float)DataObject);
                if (DataObject is double) return (double)DataObject;
                if (DataObject is decimal) return Convert.ToDouble((decimal)DataObject);
                if (DataObject is byte) return Convert.ToDouble((byte)DataObject);
                if (DataObject is sbyte) return Convert.ToDouble((sbyte)DataObject);
                if (DataObject is short) return Convert.ToDouble((short)DataObject);
                if (DataObject is ushort) return Convert.ToDouble((ushort)DataObject);
                if (DataObject is int) return Convert.ToDouble((int)DataObject);
                if (DataObject is uint) return Convert.ToDouble((uint)DataObject);
                if (DataObject is long) return Convert.ToDouble((long)DataObject);
                if (DataObject is ulong) return Convert.ToDouble((ulong)DataObject);
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向Double类型进行转换失败");
            }
        }

        /// <summary>
        /// When the raw value is float or double, Convert.ToDecimal keeps at most 7 or 15
        /// significant digits respectively. It throws OverflowException for NaN, infinities or
        /// magnitudes outside decimal's range.
        /// </summary>
        public Decimal Decimal
        {
            get
            {
                ThrowIfNull();
                if (DataObject is decimal) return (decimal)DataObject;
                if (DataObject is float) return Convert.ToDecimal((float)DataObject);
                if (DataObject is double) return Convert.ToDecimal((double)DataObject);
                if (DataObject is byte) return Convert.ToDecimal((byte)DataObject);
                if (DataObject is sbyte) return Convert.ToDecimal((sbyte)DataObject);
                if (DataObject is short) return Convert.ToDecimal((short)DataObject);
                if (DataObject is ushort) return Convert.ToDecimal((ushort)DataObject);
                if (DataObject is int) return Convert.ToDecimal((int)DataObject);
                if (DataObject is uint) return Convert.ToDecimal((uint)DataObject);
                if (DataObject is long) return Convert.ToDecimal((long)DataObject);
                if (DataObject is ulong) return Convert.ToDecimal((ulong)DataObject);
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向Decimal类型进行转换失败.");
            }
        }

        /// <summary>
        /// Returns an OscarDate from date-like values. Strings are parsed with DateTime.TryParse
        /// under the current culture, so the same text can parse differently, or fail, under other
        /// regional settings.
        /// </summary>
        public OscarDate Date
        {
            get
            {
                ThrowIfNull();
                if (DataObject is OscarDate date) return date;
                if (DataObject is OscarTimeStamp stamp) return new OscarDate((DateTime)stamp);
                if (DataObject is DateTimeOffset dto) return new OscarDate(dto.DateTime);
                if (DataObject is OscarTimeStampTZ stampz) return stampz.Date;
                if (DataObject is string str)
                {
                    if (!DateTime.TryParse(str, out DateTime datetime))
                        throw new InvalidCastException("从 " + TypeInfo.Name + " 向 OscarDate 类型进行转换失败");
                    return new OscarDate(datetime);
                }
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向 OscarDate 类型进行转换失败");
            }
        }

        /// <summary>
        /// Every date or time type is handed to OscarTime by its Ticks, except OscarDate, which
        /// uses its own constructor overload. Strings are parsed with DateTime.TryParse and then
        /// passed by Ticks as well.
        /// </summary>
        public OscarTime Time
        {
            get
            {
                ThrowIfNull();
                if (DataObject is OscarTime time) return time;
                if (DataObject is OscarTimeTZ timetz) return new OscarTime(timetz.Ticks);
                if (DataObject is OscarDate date) return new OscarTime(date);
                if (DataObject is DateTime datetime) return new OscarTime(datetime.Ticks);
                if (DataObject is DateTimeOffset datetimeoffset) return new OscarTime(datetimeoffset.Ticks);
                if (DataObject is OscarTimeStamp stamp) return new OscarTime(stamp.Ticks);
                if (DataObject is OscarTimeStampTZ stampz) return new OscarTime(stampz.Ticks);
                if (DataObject is string str)
                {
                    if (!DateTime.TryParse(str, out DateTime time_newparse))
                        throw new InvalidCastException("从 " + TypeInfo.Name + " 向 OscarTime 类型进行转换失败");
                    return new OscarTime(time_newparse.Ticks);
                }
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向 OscarTime 类型进行转换失败");
            }
        }

        /// <summary>
        /// DateTime and a parsed string reach OscarTimeStamp through implicit conversion. A
        /// DateTimeOffset keeps only its clock time and drops its offset, and an OscarTimeStampTZ
        /// is rebuilt from its date and local time, also without its zone.
        /// </summary>
        public OscarTimeStamp TimeStamp
        {
            get
            {
                ThrowIfNull();
                if (DataObject is DateTime datetime) return datetime;
                if (DataObject is OscarTimeStamp stamp) return stamp;
                if (DataObject is DateTimeOffset datetimeoffset) return datetimeoffset.DateTime;
                if (DataObject is OscarTimeStampTZ stampz) return new OscarTimeStamp(stampz.Date, stampz.LocalTime);
                if (DataObject is string str)
                {
                    if (!DateTime.TryParse(str, out DateTime datetime_parsed))
                        throw new InvalidCastException("从 " + TypeInfo.Name + " 向 OscarTimeStamp 类型进行转换失败");
                    return datetime_parsed;
                }
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向 OscarTimeStamp 类型进行转换失败");
            }
        }


        /// <summary>
        /// Yields a time with zone. A string is parsed by DateTimeOffset.TryParse, and its clock
        /// time and parsed offset are passed separately into OscarTimeTZ. Other types go through
        /// OscarTimeTZ's constructors or its explicit conversion from DateTimeOffset.
        /// </summary>
        public OscarTimeTZ TimeTZ
        {
            get
            {
                ThrowIfNull();
                if (DataObject is OscarTime time) return new OscarTimeTZ(time);
                if (DataObject is OscarTimeTZ timetz) return timetz;
                if (DataObject is DateTime datetime) return new OscarTimeTZ(datetime.Ticks);
                if (DataObject is DateTimeOffset datetimeoffset) return (OscarTimeTZ)datetimeoffset;
                if (DataObject is OscarTimeStamp stamp) return new OscarTimeTZ(stamp.Ticks);
                if (DataObject is OscarTimeStampTZ stampz) return new OscarTimeTZ(stampz.Ticks);
                if (DataObject is string str)
                {
                    if (!DateTimeOffset.TryParse(str, out DateTimeOffset datetimeoffset_parsed))
                        throw new InvalidCastException("从 " + TypeInfo.Name + " 向 OscarTimeTZ 类型进行转换失败");
                    return new OscarTimeTZ(new OscarTime(datetimeoffset_parsed.DateTime), new OscarTimeZone(datetimeoffset_parsed.Offset));
                }
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向 OscarTimeTZ 类型进行转换失败");
            }
        }

        /// <summary>
        /// Takes the same sources as TimeStamp but returns DateTime. A DateTimeOffset loses its
        /// offset, and both Oscar timestamp types rely on implicit conversion to DateTime.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                ThrowIfNull();
                if (DataObject is DateTime datetime) return datetime;
                if (DataObject is OscarTimeStamp stamp) return stamp;
                if (DataObject is DateTimeOffset datetimeoffset) return datetimeoffset.DateTime;
                if (DataObject is OscarTimeStampTZ stampz) return stampz;
                if (DataObject is string str)
                {
                    //例如 SELECT TO_TIMESTAMP_TZ('2003-03-07 15:48:00 +5:30', 'YYYY-MM-DD HH24:MI:SS TZH:TZM') FROM DUAL;
                    if (!DateTime.TryParse(str, out DateTime datetime_parsed))
                        throw new InvalidCastException("从 " + TypeInfo.Name + " 向 DateTime 类型进行转换失败");
                    return datetime_parsed;
                }
                throw new InvalidCastException("从 " + TypeInfo.Name + " 向 DateTime 类型进行转换失败");
            }
        }

        /// <summary>
        /// Only a string that Guid.TryParse accepts yields a value. Anything else, including NULL,
        /// unparseable text or a byte array, ends in OscarException rather than
        /// InvalidCastException, since this getter skips ThrowIfNull.
        /// </summary>
        public Guid Guid
        {
            get
            {
                if (DataObject is string str)
                {
                    if (Guid.TryParse(str, out Guid guid))
                        return guid;
                }
                throw new OscarException("Guid is not implemented");
            }
        }

        /// <summary>
        /// True for a null reference and for DBNull alike; Object and ThrowIfNull treat both as SQL
        /// NULL.
        /// </summary>
        public Boolean IsDbNull
        {
            get { return (DataObject == null) || (DataObject is DBNull); }
        }

        /// <summary>
        /// Guard at the top of the typed getters, so a NULL surfaces as SqlNullValueException
        /// instead of a failed cast; the message uses TypeInfo.Name.
        /// </summary>
        private void ThrowIfNull()
        {
            if (IsDbNull) throw new SqlTypes.SqlNullValueException("the value of column type '" + TypeInfo.Name + "' is null.");
        }

        /// <summary>
        /// Copies characters of the value into buffer starting at fieldoffset and returns how many
        /// were copied. With a null buffer it returns the characters left from fieldoffset instead,
        /// without touching CurrentReadOffset. Strings are read directly, and any other non-LOB
        /// value is first turned into text.
        /// </summary>
        public long GetChars(long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            // A CLOB is read at character offsets from its locator.
            if (DataObject is OscarLob charLob)
            {
                if (buffer == null)
                    return charLob.DataLength - fieldoffset;
                // Under SequentialAccess, a request that starts before the end of the previous
                // read is refused, so chunks must be requested in increasing order.
                if (IsCommandBehavior(CommandBehavior.SequentialAccess) && CurrentReadOffset > fieldoffset)
                    throw new OscarException(SqlStrings.ErrorInvalidOscarLobRead);
                long charsRead = charLob.ReadChars(fieldoffset, buffer, bufferoffset, length);
                // The position moves to the end of what the LOB actually returned.
                CurrentReadOffset = fieldoffset + charsRead;
                return charsRead;
            }
            if (DataObject is string readStr)
            {
                if (buffer == null)
                {
                    return readStr.Length - fieldoffset;
                }
                else
                {
                    if (IsCommandBehavior(CommandBehavior.SequentialAccess) && CurrentReadOffset > fieldoffset)
                    {
                        throw new OscarException(SqlStrings.ErrorInvalidOscarLobRead);
                    }
                    // The count is clamped to the characters left and never drops below zero: for
                    // "hello" with fieldoffset 3 and length 10, it copies 2 characters, "lo", and
                    // returns 2.
                    long numToRead = Math.Max(0, Math.Min(length, readStr.Length - fieldoffset));
                    Array.Copy(sourceArray: readStr.ToCharArray(), sourceIndex: fieldoffset, destinationArray: buffer, destinationIndex: bufferoffset, length: numToRead);
                    // The read position advances by the requested length, not by the copied count,
                    // so in that example CurrentReadOffset becomes 13.
                    CurrentReadOffset = fieldoffset + length;
                    return numToRead;
                }
            }
            else
            {
                // Non-string values are formatted with Convert.ToString and then read like a
                // string, with offsets counting characters of that text.
                readStr = Convert.ToString(DataObject);
                if (buffer == null)
                {
                    return readStr.Length - fieldoffset;
                }
                else
                {
                    if (IsCommandBehavior(CommandBehavior.SequentialAccess) && CurrentReadOffset > fieldoffset)
                    {
                        throw new OscarException(SqlStrings.ErrorInvalidOscarLobRead);
                    }
                    long numToRead = Math.Max(0, Math.Min(length, readStr.Length - fieldoffset));
                    Array.Copy(sourceArray: readStr.ToCharArray(), sourceIndex: fieldoffset, destinationArray: buffer, destinationIndex: bufferoffset, length: numToRead);
                    CurrentReadOffset = fieldoffset + length;
                    return numToRead;
                }
            }
        }

        /// <summary>
        /// The answer depends only on whether the owning reader's Behavior includes
        /// SequentialAccess; every caller in this class passes that same flag.
        /// </summary>
        internal bool IsCommandBehavior(CommandBehavior commandBehavior)
        {
            return (CommandBehavior.SequentialAccess == (InnerDataReader.Behavior & CommandBehavior.SequentialAccess));
        }

        /// <summary>
        /// Copies bytes of the value into buffer from fieldOffset and returns the count. With a
        /// null buffer it reports a length instead: the full length under SequentialAccess, and
        /// otherwise the length minus CurrentReadOffset, not minus fieldOffset as in GetChars.
        /// </summary>
        public long GetBytes(long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            long bytesRead = 0;
            //Check if the user is trying to read from the middle of the lob.after having read from the start.
            if (buffer != null && IsCommandBehavior(CommandBehavior.SequentialAccess) && fieldOffset < CurrentReadOffset)
                throw new OscarException(SqlStrings.ErrorInvalidOscarLobRead);

            if (DataObject is Byte[])
            {
                var readBytes = (Byte[])DataObject;
                if (buffer == null)
                {
                    //Return the length of the DataObject
                    if (IsCommandBehavior(CommandBehavior.SequentialAccess))
                    {
                        bytesRead = readBytes.Length;
                    }
                    else
                    {
                        bytesRead = readBytes.Length - CurrentReadOffset;
                    }
                }
                else
                {
                    //read bytes into buffer and return actual read bytes.
                    long numToRead = Math.Max(0, Math.Min(length, readBytes.Length - fieldOffset));
                    Array.Copy(sourceArray: readBytes, sourceIndex: fieldOffset, destinationArray: buffer, destinationIndex: bufferoffset, length: numToRead);
                    // Unlike the string path of GetChars, the position moves by the count actually
                    // copied: for a 10-byte array read at offset 8 with length 4, 2 bytes are
                    // copied and CurrentReadOffset becomes 10.
                    CurrentReadOffset = fieldOffset + numToRead;
                    return numToRead;
                }
            }
            else if (DataObject is String)
            {
                String readStr = (String)DataObject;
                if (buffer == null)
                {
                    //Return the length of the DataObject
                    if (IsCommandBehavior(CommandBehavior.SequentialAccess))
                    {
                        // For a string, the reported length counts characters, while the copy path
                        // below counts encoded bytes, so the two differ whenever the backend
                        // encoding needs several bytes for a character.
                        bytesRead = readStr.Length;
                    }
                    else
                    {
                        bytesRead = readStr.Length - CurrentReadOffset;
                    }
                }
                else
                {
                    //read bytes into buffer and return actual read bytes.
                    byte[] readBytes = Encodings.Backend.GetBytes(readStr);
                    // The whole string is encoded again on every call before the requested slice
                    // is taken, so fieldOffset and the clamp are measured in bytes of the encoded
                    // text.
                    long numToRead = Math.Max(0, Math.Min(length, readBytes.Length - fieldOffset));
                    Array.Copy(sourceArray: readBytes, sourceIndex: fieldOffset, destinationArray: buffer, destinationIndex: bufferoffset, length: numToRead);
                    CurrentReadOffset = fieldOffset + numToRead;
                    return numToRead;
                }
            }
            else if (DataObject is OscarLob)
            {
                // The LOB's length comes from DataLength, and copies go through ReadOffset; the
                // position then advances by the count ReadOffset reports.
                OscarLob readLob = (this.DataObject) as OscarLob;

                if (buffer == null)
                {
                    //Return the length of the DataObject
                    if (IsCommandBehavior(CommandBehavior.SequentialAccess))
                    {
                        bytesRead = readLob.DataLength;
                    }
                    else
                    {
                        bytesRead = readLob.DataLength - CurrentReadOffset;
                    }
                }
                else
                {
                    bytesRead = readLob.ReadOffset(fieldOffset, buffer, bufferoffset, length);
                    CurrentReadOffset = fieldOffset + bytesRead;
                    return bytesRead;
                }
            }
            else
            {
                var readBytes = (Byte[])DataObject;
                if (buffer == null)
                {
                    //Return the length of the DataObject
                    if (IsCommandBehavior(CommandBehavior.SequentialAccess))
                    {
                        bytesRead = readBytes.Length;
                    }
                    else
                    {
                        bytesRead = readBytes.Length - CurrentReadOffset;
                    }
                }
                else
                {
                    //read bytes into buffer and return actual read bytes.
                    long numToRead = Math.Max(0, Math.Min(length, readBytes.Length - fieldOffset));

                    Array.Copy(sourceArray: readBytes, sourceIndex: fieldOffset, destinationArray: buffer, destinationIndex: bufferoffset, length: numToRead);

                    bytesRead = (long)numToRead;
                    CurrentReadOffset = fieldOffset+ bytesRead;
                    return numToRead;
                }
            }

            // Only the length queries reach this point, since every copying path returns inside
            // its own branch.
            return bytesRead;
        }

    }
}
