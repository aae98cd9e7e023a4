/*
 * Adds column-name overloads to OscarDataReader so a field of the current row can be read by name
 * instead of by position. Each overload resolves the name through GetOrdinal, turns a negative
 * ordinal into an ArgumentException whose ParamName is column, and passes the ordinal to the
 * reader's own getter of the same name. The TimeSpan and DateTimeOffset lookups go instead to the
 * two ordinal overloads at the end of this class, which fetch the raw field value and either
 * convert it or throw. Every call repeats the name lookup.
 */
namespace System.Data.Common
{
    using System;
    using System.IO;
    using System.Data.OscarClient;
    using JetBrains.Annotations;

    /// <summary>表示从数据库中获取的一个只读的数据类型。可用于顺序访问数据库数据的工具.</summary>
    public static class DataReaderExtensions
    {
        #region Methods

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的布尔值
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Boolean GetBoolean(this OscarDataReader reader, string column)
        {
            // The name lookup runs on every call; nothing is cached between rows.
            var ordinal = reader.GetOrdinal(column);
            // A negative ordinal stops the call here with ArgumentException for column, whose
            // message quotes the name, so no field is read for an unknown column; the same guard
            // opens every name-based method below.
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // The argument is an int, so C# binds this to the reader's instance GetBoolean(int)
            // rather than to this string extension; instance methods win over extensions, which
            // keeps the call from looping back into this class.
            return reader.GetBoolean(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的字节
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Byte GetByte(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // Converting the stored value to a byte, and any error for a wrong type, are left to
            // the reader's GetByte(int).
            return reader.GetByte(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的字符
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Char GetChar(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // Whatever the reader's GetChar(int) returns or throws reaches the caller unchanged.
            return reader.GetChar(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的基础数据库类型名称
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static String GetDataTypeName(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // Returns the database type name, which in ADO.NET describes the column itself rather
            // than the value in the current row.
            return reader.GetDataTypeName(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的日期与时间数据
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static DateTime GetDateTime(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // Yields a DateTime; for offset-aware values the GetDateTimeOffset overload below
            // reads the field through the indexer instead.
            return reader.GetDateTime(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的十进制数据
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Decimal GetDecimal(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            return reader.GetDecimal(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列作为 double 双精度浮点数。
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Double GetDouble(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            return reader.GetDouble(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该的 <see cref="System.Type"/> 数据类型
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Type GetFieldType(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // Gives the CLR Type the reader reports for the column, which a caller can check
            // before choosing a typed getter.
            return reader.GetFieldType(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的单精度浮点数值
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Single GetFloat(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            return reader.GetFloat(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的全局唯一标识符 
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Guid GetGuid(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            return reader.GetGuid(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的 16 位有符号整数值
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Int16 GetInt16(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // The Int16, Int32 and Int64 overloads differ only in the reader getter they forward
            // to; any narrowing or range error comes from that reader method.
            return reader.GetInt16(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的 32 位有符号整数值
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Int32 GetInt32(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            return reader.GetInt32(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的 64 位有符号整数值
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Int64 GetInt64(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            return reader.GetInt64(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的字符串值
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static String GetString(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // No trimming or null substitution is applied to the returned string.
            return reader.GetString(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的时间间隔值
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static TimeSpan GetTimeSpan(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // Unlike the overloads above, this calls this class's own GetTimeSpan(OscarDataReader,
            // int) by explicit static syntax, so an interval value can be converted instead of
            // relying on a reader getter.
            return GetTimeSpan(reader, ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列作为 <see cref="DateTimeOffset"/> 类实例的值。
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static DateTimeOffset GetDateTimeOffset(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));

            // Hands off to this class's ordinal overload, which accepts only a field that is
            // already a DateTimeOffset.
            return GetDateTimeOffset(reader, ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列的当前值
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Object GetValue(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));

            // Returns the field as an object without conversion; the TimeSpan overload below uses
            // this same call for the raw value.
            return reader.GetValue(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回一个指示是否在该列中包含不存在的或缺少的值的值，作为一个 DBNull 值
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Boolean IsDBNull(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));

            // Lets callers test for a null field before using a typed getter; the answer comes
            // from the reader's IsDBNull(int).
            return reader.IsDBNull(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列作为<see cref="OscarLob"/>类型对象
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static OscarLob GetOscarLob(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // Returns the reader's large-object wrapper for the column; this method neither opens
            // nor disposes it.
            return reader.GetOscarLob(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列作为<see cref="OscarBFile"/>类型对象
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static OscarBFile GetBFile(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // Same pattern for a BFile column; the returned object is whatever the reader's
            // GetBFile(int) builds.
            return reader.GetBFile(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列作为一个 <see cref="TextReader"/> 对象
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static TextReader GetTextReader(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // The TextReader is returned as the reader created it and is not disposed here.
            return reader.GetTextReader(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后返回该列作为一个 <see cref="Stream"/> 对象.
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static Stream GetStream(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // The stream over the column's data comes from the reader's GetStream(int) and is
            // returned without wrapping.
            return reader.GetStream(ordinal);
        }

        /// <summary>
        /// 查找指定列名的序号，然后将指定列中的该行返回为指定的 <typeparamref name="T"/> 类型
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="column">列名</param>
        public static T GetFieldValue<T>(this OscarDataReader reader, string column)
        {
            var ordinal = reader.GetOrdinal(column);
            if (ordinal < 0)
                throw new ArgumentException($"不存在名称'{column}'的数据信息", nameof(column));
            // T is passed through unchanged to the reader's generic GetFieldValue<T>(int), so the
            // supported types and cast errors are the reader's.
            return reader.GetFieldValue<T>(ordinal);
        }

        /// <summary>
        /// 查找指定列序号的值，然后返回该列作为一个 <see cref="System.TimeSpan"/> 类型数据.
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="ordinal">列序号</param>
        public static TimeSpan GetTimeSpan(this OscarDataReader reader, int ordinal)
        {
            var target = reader.GetValue(ordinal);
            // A TimeSpan is returned unchanged; an OscarInterval becomes a TimeSpan built from its
            // TotalTicks, so TotalTicks of 36,000,000,000 at 10,000,000 ticks per second gives
            // exactly one hour.
            if (target is TimeSpan)
            {
                TimeSpan span = (TimeSpan)target;
                return span;
            }
            else if (target is OscarInterval)
                return new TimeSpan(((OscarInterval)target).TotalTicks);

            // Any other value, null included since is-checks fail on null, ends here with
            // InvalidCastException.
            throw new InvalidCastException("当前列数据不能转换 TimeSpan 类型数据");
        }

        /// <summary>
        /// 查找指定列序号的数据类型，然后返回该列作为一个 <see cref="DateTimeOffset"/>类型
        /// </summary>
        /// <param name="reader">数据读取对象</param>
        /// <param name="ordinal">列序号</param>
        public static DateTimeOffset GetDateTimeOffset(this OscarDataReader reader, int ordinal)
        {
            // Reads through the indexer rather than GetValue; the value is accepted only when it
            // is already a DateTimeOffset.
            Object obj = reader[ordinal];
            if (obj is DateTimeOffset)
                return (DateTimeOffset)obj;
            // Every other value, a DateTime or a null included, lands here and is reported as an
            // ArgumentException naming the ordinal parameter, not as a cast error.
            throw new ArgumentException($"列序号'{ordinal}'没有找到数据", nameof(ordinal));
        }


        #endregion

    }
}
