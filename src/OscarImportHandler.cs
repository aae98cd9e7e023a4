/*
 * Loads rows into one database table through an open connection and can also write a table's rows
 * out to a text file. Construction resolves the table by schema and name or by OID. It reads
 * column sizes and digits from the catalog, then runs a zero-row query to learn each column's type
 * and builds the type text used in the INSERT BULK column list. Callers fill the current row by
 * column position through the Set methods or AddRow, and EndRow serializes it into BufferStream;
 * the file-based ExecuteImport overloads parse a delimited file into rows the same way.
 * ExecuteImport flushes the stream and returns the count it reports, and Dispose waits for the
 * stream's background thread before disposing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace System.Data.OscarClient
{
    public sealed class OscarImportHandler : IDisposable
    {
        /// <summary>
        /// Type text per column position, filled by GetRowDesc; for example a VarChar column of
        /// size 20 gets "VarChar(20)". GetImportCommandText pairs each entry with the name at the
        /// same position in ColumnNameMaps.
        /// </summary>
        private string[] BackendTypes = null;

        /// <summary>
        /// Type text per position in the list given to SetImportOrder; it stays null until that
        /// method runs.
        /// </summary>
        private string[] BackendOrderTypes = null;

        /// <summary>
        /// Holds one slot per table column for the row being built. Set methods write by index, and
        /// an index outside the table's column count throws IndexOutOfRangeException. EndRow fills
        /// empty slots, writes them and clears the array.
        /// </summary>
        private ImportColumnData[] RowData = null;

        /// <summary>
        /// Counts rows written by the export methods; it accumulates across calls on the same
        /// handler.
        /// </summary>
        private int RowCounts = 0;

        /// <summary>
        /// Turned on by a parse method when an escape character is passed; it gates the escape
        /// branch of the parse loop.
        /// </summary>
        private bool IsExistEscChars = false;

        internal OscarConnection InnerConnection { get; }

        /// <summary>
        /// Catalog queries, the zero-row type query and every string-to-bytes encoding go through
        /// this connector.
        /// </summary>
        private OscarConnector InnerConnector => InnerConnection.InnerConnector;

        private string Schema { get; set; }

        private string Table { get; set; }

        private long TableOid { get; set; }

        /// <summary>
        /// Created in the constructor as an OscarBackendImportStream. EndRow writes to it,
        /// ExecuteImport flushes it, and Dispose disposes it and sets it to null.
        /// </summary>
        private Stream BufferStream { get; set; }

        /// <summary>
        /// Appended as given after the closing parenthesis of the INSERT BULK column list.
        /// </summary>
        private string HintParams { get; set; }

        /// <summary>
        /// GetRowDesc sets this to true when the table has a VarChar column; the file-based
        /// ExecuteImport then uses the byte parser instead of the char parser.
        /// </summary>
        public bool IsByteImport { get; set; }

        /// <summary>
        /// When true, a field that parses as empty is stored as SQL NULL instead of an empty value.
        /// </summary>
        public bool IsNull { get; set; }

        /// <summary>
        /// Supplies the column data objects used by the Set methods; EndRow resets it after each
        /// row and Dispose disposes it.
        /// </summary>
        private readonly OscarImportFactory ImportFactory = new OscarImportFactory();

        /// <summary>
        /// Maps each column position in the zero-row query to that column's name.
        /// </summary>
        private readonly Dictionary<int, string> ColumnNameMaps = new Dictionary<int, string>();

        /// <summary>
        /// Maps each position in the SetImportOrder list to the upper-cased column name. When it is
        /// non-empty it replaces the default column list in the command text.
        /// </summary>
        private readonly Dictionary<int, string> ColumnOrderMaps = new Dictionary<int, string>();

        /// <summary>
        /// Column size by catalog column name. A VarChar, Bit, Binary, VarBinary, Numeric or
        /// Decimal column missing from this map makes GetRowDesc throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, int> ColumnSizeMaps = new Dictionary<string, int>();

        /// <summary>
        /// Decimal digits by catalog column name, read only for Numeric and Decimal columns.
        /// </summary>
        private readonly Dictionary<string, int> ColumnDigitMaps = new Dictionary<string, int>();

        internal string FullTableName
        {
            get
            {
                // With Schema "S" and Table "T" this yields "S.T"; with no schema it yields just
                // "T".
                if (!Schema.IsNullOrWhiteSpace()) return Schema + "." + Table;
                return Table;
            }
        }

        /// <summary>
        /// Locates the table by schema and name; the OID -1 tells GetRowDesc to skip the OID
        /// lookup.
        /// </summary>
        public OscarImportHandler(OscarConnection connection, string schema, string table) : this(connection, schema, table, -1)
        {
        }

        /// <summary>
        /// Locates the table by OID; schema and table names are read from the catalog in
        /// GetRowDesc.
        /// </summary>
        public OscarImportHandler(OscarConnection connection, long tableOid) : this(connection, null, null, tableOid)
        {
        }

        /// <summary>
        /// Locates the table by name only, so the catalog queries match the schema against
        /// CURRENT_USER.
        /// </summary>
        public OscarImportHandler(OscarConnection connection, string table) : this(connection, null, table, -1)
        {
        }

        /// <summary>
        /// Checks the connection before anything touches the database. GetRowDesc then fills the
        /// name, size and type maps that the Set methods, EndRow and the command text depend on.
        /// </summary>
        private OscarImportHandler(OscarConnection connection, string schema, string table, long tableOid)
        {
            InnerConnection = connection;
            Schema = schema;
            Table = table;
            TableOid = tableOid;
            CheckConnectionState();
            BufferStream = new OscarBackendImportStream(this);
            GetRowDesc();
        }

        private void GetRowDesc()
        {
            // A positive OID from the OID constructor replaces Schema and Table with the catalog's
            // names before they are used below.
            if (TableOid > 0)
                GetTableAndSchemaName();
            if (FullTableName.IsNullOrWhiteSpace())
                throw new OscarException($"The table is not exist");
            // Builds the schema operand as an upper-cased SQL string literal with single quotes
            // doubled, so the schema O'X becomes 'O''X'. With no schema it uses the CURRENT_USER
            // expression.
            string nspname = Schema.IsNullOrWhiteSpace() ? "CURRENT_USER" : $"'{Schema.ToUpper().Replace("'", "''")}'";
            // Only columns with a positive ordinal position are read, in ordinal order; the table
            // name is upper-cased and quoted the same way as the schema.
            string sql = $"SELECT COLUMN_NAME, COLUMN_SIZE, DECIMAL_DIGITS FROM INFO_SCHEM.V_SYS_COLUMNS WHERE TABLE_NAME = '{Table.ToUpper().Replace("'", "''")}' and TABLE_SCHEM = {nspname} AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION";
            using (OscarCommand Sqlcmd = new OscarCommand(sql, InnerConnector))
            {
                using (var reader = Sqlcmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var columnName = reader.GetString(0);
                        var columnSize = reader.GetValue(1);
                        var decimalDigits = reader.GetValue(2);

                        // A null size or digit count leaves the column out of its map. The (int)
                        // unboxing throws InvalidCastException unless the value is a boxed int.
                        if (columnSize != DBNull.Value && columnSize != null)
                            ColumnSizeMaps.Add(columnName, (int)columnSize);
                        if (decimalDigits != DBNull.Value && decimalDigits != null)
                            ColumnDigitMaps.Add(columnName, (int)decimalDigits);
                    }
                }
            }
            // LIMIT 0 returns no rows; the reader is opened only for its row description, which
            // gives the column count, names and types.
            sql = $"SELECT * FROM {FullTableName} LIMIT 0";
            using (OscarCommand Sqlcmd = new OscarCommand(sql, InnerConnector))
            {
                using (var reader = Sqlcmd.ExecuteReader())
                {
                    int FieldCount = reader.CurrentRowDescription.NumFields;
                    RowData = new ImportColumnData[FieldCount];
                    BackendTypes = new string[FieldCount];
                    for (int i = 0; i < FieldCount; i++)
                    {
                        var DbType = reader.CurrentRowDescription[i].TypeInfo.OscarDbType;
                        // Chooses the type text per column. For example, Numeric with size 10 and
                        // digits 2 gives "Numeric(10,2)", Double gives "Double precision", and
                        // Interval is sent as Text. Any other type uses its enum name alone.
                        switch (DbType)
                        {
                            case OscarDbType.VarChar:
                                BackendTypes[i] = DbType.ToString() + "(" + ColumnSizeMaps[reader.CurrentRowDescription[i].Name].ToString() + ")";
                                // Any VarChar column switches the whole handler to byte-level file
                                // parsing.
                                IsByteImport = true;
                                break;
                            case OscarDbType.Interval:
                                BackendTypes[i] = OscarDbType.Text.ToString();
                                break;
                            case OscarDbType.Bit:
                                BackendTypes[i] = DbType.ToString() + "(" + ColumnSizeMaps[reader.CurrentRowDescription[i].Name].ToString() + ")";
                                break;
                            case OscarDbType.Double:
                                BackendTypes[i] = DbType.ToString() + " precision";
                                break;
                            case OscarDbType.Numeric:
                            case OscarDbType.Decimal:
                                BackendTypes[i] = DbType.ToString() + "(" + ColumnSizeMaps[reader.CurrentRowDescription[i].Name].ToString() + "," + ColumnDigitMaps[reader.CurrentRowDescription[i].Name].ToString() + ")";
                                break;
                            case OscarDbType.VarBinary:
                            case OscarDbType.Binary:
                                BackendTypes[i] = DbType.ToString() + "(" + ColumnSizeMaps[reader.CurrentRowDescription[i].Name].ToString() + ")";
                                break;
                            default:
                                BackendTypes[i] = DbType.ToString();
                                break;
                        }
                        // Keys run 0 to FieldCount-1, matching the positions used in RowData and
                        // BackendTypes.
                        ColumnNameMaps.Add(i, reader.CurrentRowDescription[i].Name);
                    }
                }
            }
        }

        /// <summary>
        /// The value is read when GetImportCommandText builds the command, so it has to be set
        /// before that; passing null removes the hint.
        /// </summary>
        public void SetHintParam(string hintParams)
        {
            HintParams = hintParams;
        }

        /// <summary>
        /// Looks up the OID of an ordinary table (RELKIND 'r') with the given name in the given
        /// schema and stores it in TableOid. It throws when no row comes back, and the (long)
        /// unboxing requires a boxed long.
        /// </summary>
        private long GetTableOid()
        {
            long oid = -1;
            string nspname = Schema.IsNullOrWhiteSpace() ? "CURRENT_USER" : $"'{Schema.ToUpper().Replace("'", "''")}'";
            string sql = $"SELECT C.OID FROM INFO_SCHEM.SYS_CLASS C, INFO_SCHEM.SYS_NAMESPACE N WHERE C.RELNAME='{Table.ToUpper().Replace("'", "''")}' AND C.RELKIND='r' AND N.NSPNAME={nspname} AND C.RELNAMESPACE=N.OID";
            using (OscarCommand Sqlcmd = new OscarCommand(sql, InnerConnector))
            {
                var resultTypeOid = Sqlcmd.ExecuteScalar();
                if (resultTypeOid != DBNull.Value && resultTypeOid != null)
                    oid = (long)resultTypeOid;
            }
            if (oid == -1) throw new OscarException($"The table named '{FullTableName}' is not exist");
            TableOid = oid;
            return oid;
        }

        private void GetTableAndSchemaName()
        {
            // A negative OID is rejected before any query runs.
            if (TableOid < 0) throw new OscarException(string.Format("The table OID {0} is not exist!", TableOid));
            string sql = $"select nspname, relname from INFO_SCHEM.sys_class, INFO_SCHEM.sys_namespace where sys_class.relnamespace = sys_namespace.oid and sys_class.oid = {TableOid}";
            using (OscarCommand Sqlcmd = new OscarCommand(sql, InnerConnector))
            {
                using (var reader = Sqlcmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var nspname = reader.GetValue(0);
                        var relname = reader.GetValue(1);
                        // A null catalog value leaves the name null, which GetRowDesc then rejects
                        // through its FullTableName check.
                        Schema = nspname == DBNull.Value || nspname == null ? null : (string)nspname;
                        Table = relname == DBNull.Value || relname == null ? null : (string)relname;
                    }
                    else
                        throw new OscarException(string.Format("The table OID {0} is not found any table!", TableOid));
                }
            }
        }

        private void CheckConnectionState()
        {
            // The handler needs an open connection at construction, because GetRowDesc queries
            // immediately.
            if (InnerConnection == null || !InnerConnection.IsOpen)
                throw new InvalidOperationException("The Connection is not open. Warning: The Connection you give to the construct should be open first!");
        }

        /// <summary>
        /// Sets the current row's columns by position, with null becoming SQL NULL; it does not
        /// call EndRow. An array longer than the table's column count throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void AddRow(Object[] fields)
        {
            for (int i = 0; i < fields.Length; ++i)
            {
                if (fields[i] != null)
                    SetObject(i, fields[i]);
                else
                    SetDBNull(i);
            }
        }

        private void SetObjectInternal(int index, object x)
        {
            // Dispatches on the runtime type. A Stream goes to the stream-based SetLob; types not
            // listed, such as byte, Guid or DBNull, throw OscarException.
            if (x is int) SetInt(index, (int)x);
            else if (x is byte[]) SetByteArray(index, (byte[])x);
            else if (x is char) SetChar(index, (char)x);
            else if (x is bool) SetBool(index, (bool)x);
            else if (x is Stream) SetLob(index, (Stream)x);
            else if (x is string) SetString(index, (string)x);
            else if (x is short) SetSmallInt(index, (short)x);
            else if (x is long) SetBigInt(index, (long)x);
            else if (x is DateTime) SetDateTime(index, (DateTime)x);
            else if (x is DateTimeOffset) SetDateTimeOffset(index, (DateTimeOffset)x);
            else if (x is decimal) SetDecimal(index, (decimal)x);
            else if (x is float) SetFloat(index, (float)x);
            else if (x is double) SetDouble(index, (double)x);
            else if (x is sbyte) SetSByte(index, (sbyte)x);
            else throw new OscarException("Maybe input the wrong DBType or The provider bugs");
        }

        /// <summary>
        /// Every scalar setter follows this pattern: null stores a null column, otherwise the
        /// value's text is encoded with the connector's encoding into a ByteColumnData. For
        /// example, 42 is stored as the encoded bytes of "42".
        /// </summary>
        public void SetInt(int index, int? x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetByteArray(int index, byte[] x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            // Copies the whole array, so later changes to the caller's array do not reach the
            // stored row.
            byte[] maxBuffer = new byte[x.Length];
            Array.Copy(x, 0, maxBuffer, 0, x.Length);
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        /// <summary>
        /// Copies only the first length bytes. The byte parser reuses its field buffer for every
        /// field, so the copy keeps each stored value separate; a length longer than x throws
        /// ArgumentException.
        /// </summary>
        public void SetByteArray(int index, byte[] x, int length)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            byte[] maxBuffer = new byte[length];
            Array.Copy(x, 0, maxBuffer, 0, length);
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer, length);
            RowData[index] = columnData;
        }

        public void SetChar(int index, char? x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetObject(int index, object x)
        {
            SetObjectInternal(index, x);
        }

        /// <summary>
        /// Writes the encoded bytes into a StreamColumnData instead of a ByteColumnData.
        /// </summary>
        public void SetLob(int index, byte[] x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            StreamColumnData columnData = ImportFactory.getStreamColumnData();
            columnData.WriteBytes(maxBuffer, 0, maxBuffer.Length);
            RowData[index] = columnData;
        }

        /// <summary>
        /// Hands the stream and length to StreamColumnData.WriteStream, which decides how much is
        /// read.
        /// </summary>
        public void SetLob(int index, Stream x, long length)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            StreamColumnData columnData = ImportFactory.getStreamColumnData();
            columnData.WriteStream(x, length);
            RowData[index] = columnData;
        }

        /// <summary>
        /// Copies the stream's content through StreamColumnData.WriteStream without a length limit.
        /// </summary>
        public void SetLob(int index, Stream x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            StreamColumnData columnData = ImportFactory.getStreamColumnData();
            columnData.WriteStream(x);
            RowData[index] = columnData;
        }

        /// <summary>
        /// Stores the string the same way SetString does, as a ByteColumnData.
        /// </summary>
        public void SetLob(int index, string x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetBool(int index, bool? x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            // bool.ToString produces "True" or "False", and that text is what gets encoded.
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetSmallInt(int index, short? x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetBigInt(int index, long? x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetDateTime(int index, DateTime? x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            // Sends a four-digit year, two-digit month and day, 24-hour time and six
            // fractional-second digits.
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.Value.ToString("yyyy-MM-dd HH:mm:ss.ffffff")));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetDateTimeOffset(int index, DateTimeOffset? x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            // Same layout as SetDateTime, followed by the offset in ±hh:mm form from the zzz
            // specifier.
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.Value.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz")));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetDecimal(int index, decimal? x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetFloat(int index, float? x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetDouble(int index, double? x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetString(int index, string x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            // x is already a string, so its ToString returns the same text, which is then encoded
            // with the connector's encoding.
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        public void SetSByte(int index, sbyte? x)
        {
            if (x == null)
            {
                var nullData = ImportFactory.getNullColumnData();
                RowData[index] = nullData;
                return;
            }
            byte[] maxBuffer = (OscarUtil.String2ByteArray(InnerConnector.Encodings, x.ToString()));
            ByteColumnData columnData = ImportFactory.getByteColumnData();
            columnData.setColumnBuffer(maxBuffer);
            RowData[index] = columnData;
        }

        /// <summary>
        /// Stores an explicit null; EndRow also uses this value for any column left unset.
        /// </summary>
        public void SetDBNull(int index)
        {
            RowData[index] = ImportFactory.getNullColumnData();
        }

        /// <summary>
        /// Finishes the current row and writes it to the buffer stream. It then empties every slot
        /// and resets the factory so the next row starts blank.
        /// </summary>
        public void EndRow()
        {
            // Unset columns become nulls, so every slot has an object for the two write passes
            // below.
            for (int i = 0; i < RowData.Length; ++i)
            {
                if (RowData[i] == null)
                    RowData[i] = ImportFactory.getNullColumnData();
            }
            // Writes the row marker byte 0x44 before any column data.
            BufferStream.WriteByte(0x44);
            // All PreWrite calls come before any EndWrite call, so every column's first part
            // precedes every column's second part in the stream.
            foreach (var data in RowData)
            {
                data.PreWrite(BufferStream);
            }
            foreach (var data in RowData)
            {
                data.EndWrite(BufferStream);
            }
            // Records the stream's current DataSize as the end position of this row.
            var length = ((OscarBackendImportStream)BufferStream).DataSize;
            ((OscarBackendImportStream)BufferStream).SetRowPosition(length);
            // Clears column contents while the objects are still in RowData; Array.Clear then
            // drops the references.
            ClearColumns();
            Array.Clear(RowData, 0, RowData.Length);
            ImportFactory.reset();
        }

        private void ClearColumns()
        {
            foreach (var data in RowData)
            {
                data.ClearColumns();
            }
        }

        /// <summary>
        /// Parses the whole file into rows, which are written by EndRow, and then flushes. The
        /// escape character must not appear in either separator, or the parser throws.
        /// </summary>
        public int ExecuteImport(string filePath, string columnSep, string rowSep, char esc)
        {
            if (IsByteImport)
                ByteParseFileStream(filePath, columnSep, rowSep, esc);
            else
                CharParseFileStream(filePath, columnSep, rowSep, esc);
            return ExecuteImport(InnerConnection);
        }

        /// <summary>
        /// Same as the escaped overload, but the parser receives no escape character, so separators
        /// are never treated as data.
        /// </summary>
        public int ExecuteImport(string filePath, string columnSep, string rowSep)
        {
            if (IsByteImport)
                ByteParseFileStream(filePath, columnSep, rowSep, null);
            else
                CharParseFileStream(filePath, columnSep, rowSep, null);
            return ExecuteImport(InnerConnection);
        }

        /// <summary>
        /// Reads the file as text in blocks of up to 16384 chars and builds each field in
        /// charArrays, which holds up to 10485760 chars, with end as the field length. columnNums
        /// is the current column, and conditionNums tracks escaping: 0 is outside, 1 is inside an
        /// escaped span where separators count as data, and 2 is just after a closing escape.
        /// </summary>
        private void CharParseFileStream(string filePath, string columnSep, string rowSep, char? esc)
        {
            string pathFile = filePath;
            char[] chars = new char[16384];
            int columnNums = 0;
            int conditionNums = 0;
            int charCounts = 0;
            int startIndex = 0;
            int checkConditions = 0;
            int count = -1;
            int end = 0;
            char[] charArrays = new char[10485760];
            if (!File.Exists(pathFile))
                throw new OscarException("文件不存在,请输入正确的文件路径");
            if (esc != null)
                IsExistEscChars = true;
            for (int i = 0; i < columnSep.Length; i++)
            {
                if (columnSep[i] == esc)
                    throw new OscarException("列间隔符中不能包含转义字符");
            }
            for (int i = 0; i < rowSep.Length; i++)
            {
                if (rowSep[i] == esc)
                    throw new OscarException("行间隔符中不能包含转义字符");
            }
            // checkConditions is the longer separator's length, so a separator split across two
            // reads can still be matched.
            checkConditions = rowSep.Length > columnSep.Length ? rowSep.Length : columnSep.Length;
            using (StreamReader reader = new StreamReader(filePath))
            {
                while (count != 0)
                {
                    // Reads after any carried-over tail. A return of 0 marks end of file and ends
                    // the outer loop.
                    count = reader.Read(chars, startIndex, chars.Length - startIndex);
                    charCounts = startIndex + count;
                    startIndex = 0;
                    for (int i = 0; i < charCounts; i++)
                    {
                        // Moves the last few chars, at most checkConditions of them, to the buffer
                        // front so the next read continues them. With a 1-char column separator
                        // and a 2-char row separator, the last 2 chars of a full 16384-char block
                        // move to positions 0 and 1 and startIndex becomes 2. At end of file
                        // (count 0) this is skipped, so the tail is processed.
                        if ((charCounts - i <= checkConditions) && count != 0)
                        {
                            Array.Copy(chars, i, chars, 0, charCounts - i);
                            startIndex += charCounts - i;
                            break;
                        }
                        // A column separator counts only outside an escaped span. A partial match
                        // stores the first char as data, and scanning continues at the next char.
                        if (chars[i] == columnSep[0] && conditionNums != 1)
                        {
                            int index = i;
                            for (int j = 0; j < columnSep.Length; j++)
                            {
                                if (columnSep[j] != chars[index]) break;
                                index++;
                            }
                            if (index == i + columnSep.Length)
                            {
                                // Moves i to the separator's last char, so the loop's ++i lands
                                // just after it.
                                i = index - 1;
                                string s = new string(charArrays, 0, end);
                                // An empty field becomes NULL only when IsNull is set; otherwise
                                // it is stored as an empty string.
                                if (string.Empty.Equals(s) && IsNull)
                                {
                                    SetString(columnNums, null);
                                }
                                else
                                {
                                    SetString(columnNums, s);
                                }
                                columnNums++;
                                end = 0;
                            }
                            else
                            {
                                charArrays[end] = chars[i];
                                end++;
                            }
                        }
                        else if (esc == chars[i] && IsExistEscChars)
                        {
                            // The escape chars themselves are not stored. With escape '"', the
                            // input "a,b" gives the field a,b: the first quote sets state 1, the
                            // comma is kept as data, and the closing quote sets state 2, which
                            // resets to 0 because the next char is not a quote.
                            conditionNums++;
                            if (conditionNums == 2)
                            {
                                // A doubled escape inside a span stores one escape char, returns
                                // the state to 1 and skips the second one; for example "x""y"
                                // gives x"y.
                                if (chars[i + 1] != esc)
                                    conditionNums = 0;
                                else if (chars[i + 1] == esc)
                                {
                                    charArrays[end] = chars[i];
                                    end++;
                                    conditionNums--;
                                    i++;
                                }
                            }
                        }

                        else if (chars[i] == rowSep[0] && conditionNums != 1)
                        {
                            // Matches the row separator the same way as the column separator, but
                            // only outside an escaped span. It stores the last field, then ends
                            // the row.
                            int index = i;
                            for (int j = 0; j < rowSep.Length; j++)
                            {
                                if (rowSep[j] != chars[index]) break;
                                index++;
                            }
                            if (index == i + rowSep.Length)
                            {
                                i = index - 1;
                                string s = new string(charArrays, 0, end);
                                if (string.Empty.Equals(s) && IsNull)
                                {
                                    SetString(columnNums, null);
                                }
                                else
                                {
                                    SetString(columnNums, s);
                                }
                                // EndRow runs only after at least one column separator in the row,
                                // so a line with no column separator produces no row.
                                if (columnNums != 0) EndRow();
                                columnNums = 0;
                                end = 0;
                            }
                            else
                            {
                                charArrays[end] = chars[i];
                                end++;
                            }
                        }
                        else
                        {
                            charArrays[end] = chars[i];
                            end++;
                        }
                    }
                }
                // Handles a last field that has no row separator after it and ends that row the
                // same way.
                if (end != 0)
                {
                    string s = new string(charArrays, 0, end);
                    // Trims the last field unless its backend type text contains "VARCHAR", "CHAR"
                    // or "TEXT"; the comparison is case-sensitive.
                    if (BackendTypes[columnNums].IndexOf("VARCHAR") == -1 && BackendTypes[columnNums].IndexOf("CHAR") == -1 && BackendTypes[columnNums].IndexOf("TEXT") == -1)
                    {
                        s = s.Trim();
                    }
                    if (string.Empty.Equals(s) && IsNull)
                    {
                        SetString(columnNums, null);
                    }
                    else
                    {
                        SetString(columnNums, s);
                    }
                    if (columnNums != 0) EndRow();
                    columnNums = 0;
                    end = 0;
                }
            }
        }

        /// <summary>
        /// Same algorithm as CharParseFileStream, but it works on raw file bytes with a 16384-byte
        /// block and a 10485760-byte field buffer. Separator and escape chars are compared by
        /// casting each to a byte, which keeps only its low 8 bits.
        /// </summary>
        private void ByteParseFileStream(string filePath, string columnSep, string rowSep, char? esc)
        {
            string pathFile = filePath;
            byte[] bytes = new byte[16384];
            int colNumbers = 0;
            int conditionNums = 0;
            int charCounts = 0;
            int startIndex = 0;
            int checkConditions = 0;
            int count = -1;
            int end = 0;
            byte[] byteArrays = new byte[10485760];
            if (!File.Exists(pathFile))
                throw new OscarException("文件不存在,请输入正确的文件路径");
            if (esc != null)
                IsExistEscChars = true;
            for (int i = 0; i < columnSep.Length; i++)
            {
                if (columnSep[i] == esc)
                    throw new OscarException("列间隔符中不能包含转义字符");
            }
            for (int i = 0; i < rowSep.Length; i++)
            {
                if (rowSep[i] == esc)
                    throw new OscarException("行间隔符中不能包含转义字符");
            }
            checkConditions = rowSep.Length > columnSep.Length ? rowSep.Length : columnSep.Length;
            // FileMode.Open requires the file to exist.
            using (FileStream fsRead = new FileStream(filePath, FileMode.Open))
            {
                while (count != 0)
                {
                    count = fsRead.Read(bytes, startIndex, bytes.Length - startIndex);
                    charCounts = startIndex + count;
                    startIndex = 0;
                    for (int i = 0; i < charCounts; i++)
                    {
                        if ((charCounts - i <= checkConditions) && count != 0)
                        {
                            Array.Copy(bytes, i, bytes, 0, charCounts - i);
                            startIndex += charCounts - i;
                            break;
                        }
                        if (bytes[i] == (byte)columnSep[0] && conditionNums != 1)
                        {
                            int index = i;
                            for (int j = 0; j < columnSep.Length; j++)
                            {
                                if ((byte)columnSep[j] != bytes[index]) break;
                                index++;
                            }
                            if (index == i + columnSep.Length)
                            {
                                i = index - 1;
                                // An empty field with IsNull set becomes NULL; otherwise the first
                                // end bytes of the shared buffer are copied by SetByteArray.
                                if (end == 0 && IsNull)
                                {
                                    SetDBNull(colNumbers);
                                }
                                else
                                {
                                    SetByteArray(colNumbers, byteArrays, end);
                                }
                                colNumbers++;
                                end = 0;
                            }
                            else
                            {
                                byteArrays[end] = bytes[i];
                                end++;
                            }
                        }
                        else if (IsExistEscChars && (byte)esc.Value == bytes[i])
                        {
                            // Escape handling matches the char parser: spans between single
                            // escapes keep separators as data, and a doubled escape stores one
                            // escape byte.
                            conditionNums++;
                            if (conditionNums == 2)
                            {
                                if (bytes[i + 1] != (byte)esc.Value)
                                    conditionNums = 0;
                                else if (bytes[i + 1] == (byte)esc.Value)
                                {
                                    byteArrays[end] = bytes[i];
                                    end++;
                                    conditionNums--;
                                    i++;
                                }
                            }

                        }
                        else if (bytes[i] == (byte)rowSep[0] && conditionNums != 1)
                        {
                            int index = i;
                            for (int j = 0; j < rowSep.Length; j++)
                            {
                                if ((byte)rowSep[j] != bytes[index]) break;
                                index++;
                            }
                            if (index == i + rowSep.Length)
                            {
                                i = index - 1;
                                if (end == 0 && IsNull)
                                {
                                    SetDBNull(colNumbers);
                                }
                                else
                                {
                                    SetByteArray(colNumbers, byteArrays, end);
                                }
                                // As in the char parser, a line with no column separator produces
                                // no row.
                                if (colNumbers != 0) EndRow();
                                colNumbers = 0;
                                end = 0;
                            }
                            else
                            {
                                byteArrays[end] = bytes[i];
                                end++;
                            }
                        }
                        else
                        {
                            byteArrays[end] = bytes[i];
                            end++;
                        }
                    }
                }
                // Stores a last field that has no row separator after it and ends the row if it
                // had more than one column.
                if (end != 0)
                {
                    if (colNumbers == 0 && IsNull)
                    {
                        SetDBNull(colNumbers);
                    }
                    else
                    {
                        SetByteArray(colNumbers, byteArrays, end);
                    }
                    if (colNumbers != 0) EndRow();
                    colNumbers = 0;
                    end = 0;
                }
            }
        }

        /// <summary>
        /// Builds "INSERT BULK name (col type,...)" plus any hint text. For columns A Int and B
        /// VarChar(10) on table S.T with no hint, the result is "INSERT BULK S.T (A Int,B
        /// VarChar(10))".
        /// </summary>
        internal string GetImportCommandText()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("INSERT BULK " + FullTableName + " (");
            // With an import order set, keys 0 to Count-1 are looked up. A name from
            // SetImportOrder that matched no column leaves a gap in the keys, and the lookup then
            // throws KeyNotFoundException.
            if (ColumnOrderMaps.Count != 0)
            {
                for (int i = 0; i < ColumnOrderMaps.Count; i++)
                {
                    if (i != ColumnOrderMaps.Count - 1)
                    {
                        builder.Append(ColumnOrderMaps[i]).Append(" ");
                        builder.Append(BackendOrderTypes[i]).Append(",");
                    }
                    else
                    {
                        builder.Append(ColumnOrderMaps[i]).Append(" ");
                        builder.Append(BackendOrderTypes[i]).Append(")");
                    }
                }
            }
            else
            {
                for (int i = 0; i < BackendTypes.Length; i++)
                {
                    if (i != BackendTypes.Length - 1)
                    {
                        builder.Append(ColumnNameMaps[i]).Append(" ");
                        builder.Append(BackendTypes[i]).Append(",");
                    }
                    else
                    {
                        builder.Append(ColumnNameMaps[i]).Append(" ");
                        builder.Append(BackendTypes[i]).Append(")");
                    }
                }
            }

            if (HintParams != null)
                builder.Append(HintParams);
            return builder.ToString();
        }

        /// <summary>
        /// 用创建Handler的连接导入已添加的行，并返回受到影响的行数
        /// </summary>
        /// <returns></returns>
        public int ExecuteImport()
        {
            return ExecuteImport(InnerConnection);
        }

        /// <summary>
        /// 解析报文需要获取字段类型
        /// </summary>
        /// <param name="columnNames"></param>
        public void SetImportOrder(string[] columnNames)
        {
            // Matches each name, upper-cased, against the table's column names with a
            // case-sensitive Equals and records its type at the same position. Calling this twice
            // adds duplicate keys and throws ArgumentException.
            BackendOrderTypes = new string[columnNames.Length];
            for (int i = 0; i < columnNames.Length; i++)
            {
                for (int j = 0; j < ColumnNameMaps.Count; j++)
                {
                    if (ColumnNameMaps[j].Equals(columnNames[i].ToUpper()))
                    {
                        ColumnOrderMaps.Add(i, columnNames[i].ToUpper());
                        BackendOrderTypes[i] = BackendTypes[j];
                    }
                }
            }
        }

        /// <summary>
        /// 获取指定表的所有内容，导至外部文件 
        /// </summary>
        /// <param name="path"></param>
        public void ExportCSVData(string path, string columnSep, string rowSep, char escape)
        {
            // Rows accumulate in builder; whatever remains after the read loop is written once the
            // command is disposed.
            StringBuilder builder = new StringBuilder();
            string sql = $"SELECT * FROM {FullTableName}";
            char[] chars = { escape };
            // The output file is path followed by the full table name and ".txt", so path needs
            // its own trailing separator. Existing content is kept and new rows are appended.
            using (FileStream fileStream = new FileStream(path + FullTableName + ".txt", FileMode.Append, FileAccess.Write))
            {
                using (StreamWriter stream = new StreamWriter(fileStream))
                {
                    using (var cmd = new OscarCommand(sql, InnerConnection))
                    {
                        try
                        {
                            var reader = cmd.ExecuteReader();
                            int FieldCount = reader.FieldCount;
                            while (reader.Read())
                            {
                                for (int i = 0; i < FieldCount; i++)
                                {
                                    // A database null becomes an empty string here, because
                                    // DBNull.ToString returns String.Empty.
                                    string stringData = reader.GetValue(i).ToString();
                                    int index = stringData.IndexOf(escape);
                                    // A value that contains the column separator, the row
                                    // separator or the escape char is wrapped in escapes, and each
                                    // escape inside it is doubled. With escape '"', the value a"b
                                    // is written as "a""b", which the import parsers read back as
                                    // a"b.
                                    if (-1 != stringData.IndexOf(columnSep) || -1 != stringData.IndexOf(rowSep) || -1 != index)
                                    {
                                        builder.Append(escape);
                                        if (index != -1)
                                        {
                                            // Splitting on the escape and joining the pieces with
                                            // a doubled escape replaces each escape in the value
                                            // with two.
                                            string[] strList = stringData.Split(chars, StringSplitOptions.None);
                                            for (int j = 0; j < strList.Length; j++)
                                            {
                                                if (j != strList.Length - 1)
                                                {
                                                    builder.Append(strList[j]);
                                                    builder.Append(escape);
                                                    builder.Append(escape);
                                                }
                                                else
                                                {
                                                    builder.Append(strList[j]);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            builder.Append(stringData);
                                        }
                                        builder.Append(escape);
                                    }
                                    else
                                    {
                                        builder.Append(stringData);
                                    }
                                    if (i != FieldCount - 1)
                                    {
                                        builder.Append(columnSep);
                                    }
                                }
                                builder.Append(rowSep);
                                RowCounts = RowCounts + 1;
                            }
                            // This check runs once, after the read loop has finished.
                            if (RowCounts % 100 == 0)
                            {
                                stream.Write(builder.ToString());
                                builder.Clear();
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    }
                    stream.Write(builder.ToString());
                }
            }
        }

        public void ExportData(string path)
        {
            // Uses a comma between columns and CRLF between rows.
            ExportData(path, ",", "\r\n");
        }

        /// <summary>
        /// 输入对应的列分隔符和行分隔符
        /// </summary>
        /// <param name="path"></param>
        /// <param name="columnSep"></param>
        /// <param name="rowSep"></param>
        public void ExportData(string path, string columnSep, string rowSep)
        {
            // Same file and query as ExportCSVData, but every value is written as its text with no
            // escaping, so a value holding a separator is not marked.
            string sql = $"SELECT * FROM {FullTableName}";
            using (FileStream fileStream = new FileStream(path + FullTableName + ".txt", FileMode.Append, FileAccess.Write))
            using (StreamWriter stream = new StreamWriter(fileStream))
            using (var cmd = new OscarCommand(sql, InnerConnection))
            using (var reader = cmd.ExecuteReader())
            {
                // Database nulls are written as empty text, and rows are streamed straight to the
                // file without buffering here.
                int FieldCount = reader.FieldCount;
                while (reader.Read())
                {
                    for (int i = 0; i < FieldCount; i++)
                    {
                        stream.Write(reader.GetValue(i).ToString());
                        if (i != FieldCount - 1)
                            stream.Write(columnSep);
                    }
                    stream.Write(rowSep);
                    RowCounts = RowCounts + 1;
                }
            }
        }

        /// <summary>
        /// 执行最后一次导入操作，并返回受到影响的行数
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public int ExecuteImport(OscarConnection conn)
        {
            // Flushing pushes the rows written by EndRow through the import stream; the affected
            // count is then read from that stream.
            BufferStream.Flush();
            return ((OscarBackendImportStream)BufferStream).AfecctedCounts;
        }

        public void Dispose()
        {
            if (BufferStream != null)
            {
                // Waits for the stream's background thread to finish before the stream is disposed
                // under it.
                if (BufferStream is OscarBackendImportStream OBIS && OBIS.BackEndDataThread != null && OBIS.BackEndDataThread.IsAlive)
                {
                    OBIS.BackEndDataThread.Join();
                }
                BufferStream.Dispose();
                // Setting the stream to null makes a second Dispose skip the stream; the factory
                // is disposed on every call.
                BufferStream = null;
            }
            ImportFactory.Dispose();
        }
    }
}
