using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace System.Data.OscarClient
{
    /// <summary>
    /// Provides a means of reading a forward-only stream of rows from a Oscar
    /// database.
    /// </summary>
    public abstract class OscarDataReader : DbDataReader
    {
        #region Events

        public event EventHandler ReaderClosedEvent;

        #endregion

        #region Fields

        internal bool ReachedEnd;
        internal bool ReadCalled;
        private bool _disposed;

        #endregion


        #region Abstract Properties

        internal abstract OscarRowDescription CurrentRowDescription { get; set; }
        internal abstract Nullable<long> LastInsertedOid { get; }

        #endregion

        #region Abstract Methods

        internal abstract ResultsetData GetValueInternal(int index);
        internal abstract void CheckHaveRow();

        #endregion

        #region Support Classes

        /// <summary>
        /// Internal class to contain all data relevent to a table
        /// </summary>
        private class Table
        {
            /// <summary>
            /// The database catalog name.
            /// </summary>
            public string CatalogName { get; set; }

            /// <summary>
            /// The table schema name.
            /// </summary>
            public string SchemaName { get; set; }

            /// <summary>
            /// The table name.
            /// </summary>
            public string TableName { get; set; }

            public long Id { get; set; }

            /// <summary>
            /// Constructor, set all properties
            /// </summary>
            /// <param name="fieldData"></param>
            public Table(OscarRowDescription.FieldData fieldData)
            {
                CatalogName = fieldData.CatalogName;
                SchemaName = fieldData.SchemaName;
                TableName = fieldData.TableName;
                Id = fieldData.TypeOID;
            }

            /// <summary>
            /// Return HashCode based on the sum of the hash codes of Catalog, Schema and Table name
            /// </summary>
            /// <returns></returns>
            public override int GetHashCode()
            {
                // Consistent with Equals, which compares the same three names. Id takes no part in
                // either.
                return CatalogName.GetHashCode() + SchemaName.GetHashCode() + TableName.GetHashCode();
            }

            /// <summary>
            /// Equals is overridden to compare Table by CatalogName, SchemaName, and TableName.
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public override bool Equals(object obj)
            {
                bool retVal = false;

                Table tableObj = obj as Table;

                if (tableObj != null
                        && tableObj.CatalogName.Equals(this.CatalogName)
                        && tableObj.SchemaName.Equals(this.SchemaName)
                        && tableObj.TableName.Equals(this.TableName)
                    )
                {
                    retVal = true;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Internal class to contain all data relevent to a column
        /// </summary>
        private class Column
        {
            /// <summary>
            /// The table object we're tied to
            /// </summary>
            public Table relTable;

            /// <summary>
            /// The column's name
            /// </summary>
            public string Name;

            /// <summary>
            /// If the column allows DBNull or not
            /// </summary>
            public bool NullAble;

            /// <summary>
            /// The table column number
            /// </summary>
            public short ColumnNum;

            /// <summary>
            /// The column's default value
            /// </summary>
            public string ColumnDefault;

            /// <summary>
            /// If the column is an auto_increment column
            /// </summary>
            public bool IsAutoIncrement;

            public bool IsKey;
            public bool IsUnique;

            /// <summary>
            /// Constructor, set all default values
            /// </summary>
            /// <param name="name"></param>
            public Column(string name)
            {
                Name = name;

                relTable = null;
                NullAble = false;
                ColumnNum = 1;
                ColumnDefault = "";
                IsAutoIncrement = false;
                IsKey = false;
                IsUnique = false;
            }
        }

        #endregion


        /// <summary>
        /// Collection of Keys
        /// </summary>
        private class KeyLookup
        {
            public readonly List<string> PrimaryKeys = new List<string>();
            public readonly List<string> UniqueColumns = new List<string>();
        };


        /// <summary>
        /// The command behavior the reader was created with.
        /// </summary>
        internal CommandBehavior Behavior { get; }

        /// <summary>
        /// The command that this reader is reading from
        /// </summary>
        internal IOscarDbCommand DbCommand { get; private set; }

        /// <summary>
        /// The connector that this reader is using
        /// </summary>
        internal OscarConnector? InnerConnector { get; private set; }

        /// <summary>
        /// The connection that this reader is using
        /// </summary>
        internal OscarConnection? InnerConnection => InnerConnector?.OuterConnection;

        /// <summary>
        /// 查询标识符
        /// </summary>
        public byte[] QueryId { get; set; }

        /// <summary>
        /// Cached schema table of the current result set.
        /// </summary>
        internal DataTable? CurrentResultsetSchema { get; set; }

        /// <summary>
        /// Gets a value indicating whether the OscarDataReader is closed
        /// </summary>
        public override bool IsClosed => _disposed;

        internal OscarDataReader(IOscarDbCommand command, CommandBehavior behavior)
        {
            Behavior = behavior;
            DbCommand = command;
            InnerConnector = command.InnerConnector;
            // Marks the command as having a live reader. Close and Dispose clear this flag.
            DbCommand.DbReaderNotDisposed = true;
        }

        /// <summary>
        /// Checks if the given field index is valid. If it isn't,
        /// <see cref="IndexOutOfRangeException"/> will be thrown.
        /// </summary>
        /// <param name="fieldIndex">The field index to check.</param>
        /// <exception cref="System.IndexOutOfRangeException">
        /// The field index is negative or greater than the number of fields.
        /// </exception>
        protected virtual void CheckIndex(int fieldIndex)
        {
            // With no row description every index is out of range, so this also fails before any
            // result set is available.
            if (CurrentRowDescription == null || fieldIndex < 0 || fieldIndex >= CurrentRowDescription.NumFields)
            {
                throw new IndexOutOfRangeException(String.Format("Field index {0} is out of range.", fieldIndex));
            }
        }

        /// <summary>
        /// Tries to get the <see cref="OscarBackendTypeInfo"/> for the given field index.
        /// </summary>
        /// <param name="fieldIndex"></param>
        /// <param name="backendTypeInfo"></param>
        /// <returns></returns>
        private bool TryGetTypeInfo(int fieldIndex, out OscarBackendTypeInfo? backendTypeInfo)
        {
            CheckIndex(fieldIndex);
            // A field without backend type info makes the callers below fall back to text-based
            // answers rather than throwing.
            return (backendTypeInfo = CurrentRowDescription[fieldIndex].TypeInfo) != null;
        }



        /// <summary>
        /// Gets the data type name of the specified column.
        /// </summary>
        public override string GetDataTypeName(int index)
        {
            if (!TryGetTypeInfo(index, out OscarBackendTypeInfo? backendTypeInfo))
            {
                // With no type info the type OID is returned as a string in place of a type name.
                return GetDataTypeOID(index);
            }
            return backendTypeInfo.Name;
        }

        /// <summary>
        /// Gets the data type of the specified column.
        /// </summary>
        public override Type GetFieldType(int index)
        {
            if (!TryGetTypeInfo(index, out OscarBackendTypeInfo? backendTypeInfo))
            {
                return typeof(string);
            }
            return backendTypeInfo.Type;
        }

        /// <summary>
        /// Gets the number of columns in the current row.
        /// </summary>
        public override int FieldCount
        {
            get
            {
                // Reports -1 rather than 0 when no row description exists, so callers can tell no
                // result set from an empty one.
                if (CurrentRowDescription != null)
                {
                    return CurrentRowDescription.NumFields;
                }

                return -1;
            }
        }

        /// <summary>
        /// Gets the name of the column, given the zero-based column ordinal.
        /// </summary>
        public override string GetName(int index)
        {
            CheckIndex(index);
            return CurrentRowDescription[index].AliasName;
        }

        /// <summary>
        /// Returns the type OID of the column specified by the column index as a string.
        /// </summary>
        /// <param name="index">The zero-based column index.</param>
        public string GetDataTypeOID(int index)
        {
            CheckIndex(index);
            return CurrentRowDescription[index].TypeOID.ToString();
        }

        /// <summary>
        /// Gets the value of a column in its native format.
        /// </summary>
        public override object this[int index] => GetValueInternal(index).Object;

        /// <summary>
        /// Returns the column ordinal given the name of the column.
        /// </summary>
        /// <param name="name">Name of the column.</param>
        public override int GetOrdinal(string name)
        {
            if (CurrentRowDescription == null)
            {
                throw new InvalidOperationException("CurrentDescription is null. Ensure that the reader has been initialized with a valid result set.");
            }

            // No not-found check is made here. Whatever FieldIndex returns is passed on, unlike
            // the string indexer below, which throws on -1.
            return CurrentRowDescription.FieldIndex(name);
        }


        /// <summary>
        /// Gets the value of the specified column as an instance of <see cref="System.Object"/>.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <returns>The value of the specified column.</returns>
        public override object this[string name]
        {
            get
            {
                if (CurrentRowDescription == null)
                {
                    throw new InvalidOperationException("CurrentDescription is null. Ensure that the reader has been initialized with a valid result set.");
                }
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("Field name cannot be null or empty.", "name");
                }
                int index = CurrentRowDescription.FieldIndex(name);
                // A missing name raises IndexOutOfRangeException, matching what the base class
                // contract uses for a bad column name.
                if (index == -1)
                {
                    throw new IndexOutOfRangeException("Field Name '" + name + "' not found.");
                }
                return GetValue(index);
            }
        }


        /// <summary>
        /// Gets the DbType of the column.
        /// </summary>
        /// <param name="index">The zero-based column ordinal.</param>
        /// <returns>The DbType of the column</returns>
        public DbType GetFieldDbType(int index)
        {
            if (!TryGetTypeInfo(index, out OscarBackendTypeInfo? backendTypeInfo))
            {
                return DbType.String;
            }
            return backendTypeInfo.DbType;
        }

        /// <summary>
        /// Gets the Oscar data type of the column.
        /// </summary>
        /// <param name="index">The zero-based column ordinal.</param>
        /// <returns>
        /// The <see cref="OscarDbType"/> of the column.
        /// </returns>
        public OscarDbType GetFieldOscarDbType(int index)
        {
            if (!TryGetTypeInfo(index, out OscarBackendTypeInfo? backendTypeInfo))
            {
                return OscarDbType.Text;
            }
            return backendTypeInfo.OscarDbType;
        }

        /// <summary>
        /// Read column as OscarInterval for Unsupported Type.
        /// </summary>
        internal OscarInterval GetInterval(int index)
        {
            return (OscarInterval)GetValue(index);
        }

        internal OscarTime GetTime(int index)
        {
            return GetValueInternal(index).Time;
        }

        internal OscarTimeTZ GetTimeTZ(int index)
        {
            return GetValueInternal(index).TimeTZ;
        }

        internal OscarTimeStamp GetTimeStamp(int index)
        {
            return (OscarTimeStamp)GetValue(index);
        }


        internal OscarTimeStampTZ GetTimeStampTZ(int index)
        {
            return (OscarTimeStampTZ)GetValue(index);
        }

        internal OscarDate GetDate(int index)
        {
            return GetValueInternal(index).Date;
        }

        /// <summary>
        /// Returns the value of the column specified by the column index as an <see cref="OscarBFile">OscarBFile</see> instance.
        /// </summary>
        /// <param name="index">The zero-based column index.</param>
        /// <returns>
        /// The value of the column specified by the column index as an OscarBFile instance.
        /// </returns>
        public OscarBFile GetBFile(int index)
        {
            return new OscarBFile(InnerConnection, (string)GetValueInternal(index).Object);
        }

        /// <summary>
        /// 获取字段的大对象。
        /// </summary>
        /// <param name="index">The zero-based column index.</param>
        /// <returns>
        /// Found Lob field
        /// </returns>
        public OscarLob GetOscarLob(int index)
        {
            return GetValueInternal(index).Lob;
        }

        /// <summary>
        /// 发送关闭事件
        /// </summary>

        protected void SendClosedEvent()
        {
            // Raised for each listener subscribed when it is called. With no subscribers nothing
            // happens.
            ReaderClosedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the value of the specified column as a Guid.
        /// </summary>
        /// <param name="index">The zero-based column index.</param>
        /// <returns>
        /// Found Guid field
        /// </returns>
        public override Guid GetGuid(int index)
        {
            return GetValueInternal(index).Guid;
        }


        /// <summary>
        /// Gets the value of the specified column as a 16-bit signed integer.
        /// </summary>
        /// <param name="index">The zero-based column index.</param>
        /// <returns>The value of the specified column.</returns>
        public override short GetInt16(int index)
        {
            return GetValueInternal(index).Int16;
        }

        /// <summary>
        /// Gets the value of the specified column as a 32-bit signed integer.
        /// </summary>
        /// <param name="index">The zero-based column index.</param>
        /// <returns>The value of the specified column.</returns>
        public override int GetInt32(int index)
        {
            return GetValueInternal(index).Int32;
        }

        /// <summary>
        /// Gets the value of the specified column as a 64-bit signed integer.
        /// </summary>
        /// <param name="index">The zero-based column index.</param>
        /// <returns>The value of the specified column.</returns>
        public override long GetInt64(int index)
        {
            return GetValueInternal(index).Int64;
        }

        public override float GetFloat(int index)
        {
            return GetValueInternal(index).Single;
        }

        /// <summary>
        /// Gets the value of the specified column as a double-precision floating point number.
        /// </summary>
        /// <param name="index">The zero-based column index.</param>
        /// <returns>The value of the specified column.</returns>
        public override double GetDouble(int index)
        {
            return GetValueInternal(index).Double;
        }


        /// <summary>
        /// Gets the value of the specified column as a String.
        /// </summary>
        /// <param name="index">The zero-based column index.</param>
        /// <returns>The value of the specified column.</returns>
        public override string GetString(int index)
        {
            return GetValueInternal(index).String;
        }


        public override decimal GetDecimal(int index)
        {
            return GetValueInternal(index).Decimal;
        }

        public override bool GetBoolean(int index)
        {
            return GetValueInternal(index).Boolean;
        }


        public override byte GetByte(int index)
        {
            return GetValueInternal(index).Byte;
        }

        public override char GetChar(int index)
        {
            string value = GetString(index);
            // Only a string of exactly one character converts, so an empty string fails as well as
            // a longer one.
            if (value.Length != 1)
                throw new InvalidCastException("Cannot convert string to char. The string must be exactly one character long.");
            return value[0];
        }



        /// <summary>
        /// The value of the specified column as a DateTime object.
        /// </summary>
        /// <param name="index">The zero-based column ordinal.</param>
        /// <returns>The value of the specified column.</returns>
        public override DateTime GetDateTime(int index)
        {
            return GetValueInternal(index).DateTime;
        }

        public override int Depth
        {
            // Rows are never nested, so the depth is always 0.
            get { return 0; }
        }


        public override int GetValues(object[] outValues)
        {
            CheckHaveRow();
            // Copies no more than the smaller of the array length and the field count, and returns
            // that number. An array of length 0 copies nothing and returns 0.
            int length = (outValues.Length < FieldCount ? outValues.Length : FieldCount);
            for (int i = 0; i < length; i++)
            {
                outValues[i] = this.GetValue(i);
            }
            return length;
        }

        public override DataTable GetSchemaTable()
        {
            string sClassName = "OscarDataReader";
            OscarEventLog.LogMethodEnter(LogLevel.Debug, sClassName, "GetSchemaTable", "GetSchemaTalbe");

            // The schema table is built once and reused until CurrentResultsetSchema is reset. A
            // result set with no fields yields null, so nothing is cached and it is recomputed on
            // every call.
            return CurrentResultsetSchema ?? (CurrentResultsetSchema = GetResultsetSchema());
        }


        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        /// <summary>
        /// Builds the DataTable returned by GetSchemaTable, with one row per result field, using
        /// the standard schema column names.
        /// </summary>
        private DataTable GetResultsetSchema()
        {
            DataTable schema = null; //our table object for schema rows
            // The schema is only built when the result set has fields. Otherwise this method
            // returns null.
            if (CurrentRowDescription.NumFields > 0)
            {
                schema = new DataTable("SchemaTable");
                schema.Columns.Add("ColumnName", typeof(string));
                schema.Columns.Add("ColumnOrdinal", typeof(int));
                schema.Columns.Add("ColumnSize", typeof(int));
                schema.Columns.Add("NumericPrecision", typeof(int));
                schema.Columns.Add("NumericScale", typeof(int));
                schema.Columns.Add("IsUnique", typeof(bool));
                schema.Columns.Add("IsKey", typeof(bool));
                schema.Columns.Add("BaseCatalogName", typeof(string));
                schema.Columns.Add("BaseColumnName", typeof(string));
                schema.Columns.Add("BaseSchemaName", typeof(string));
                schema.Columns.Add("BaseTableName", typeof(string));
                schema.Columns.Add("DataType", typeof(Type));
                schema.Columns.Add("DataTypeName", typeof(string));

                schema.Columns.Add("AllowDBNull", typeof(bool));
                schema.Columns.Add("ProviderType", typeof(string));
                schema.Columns.Add("IsAliased", typeof(bool));
                schema.Columns.Add("IsExpression", typeof(bool));
                schema.Columns.Add("IsIdentity", typeof(bool));
                schema.Columns.Add("IsAutoIncrement", typeof(bool));
                schema.Columns.Add("IsRowVersion", typeof(bool));
                schema.Columns.Add("IsHidden", typeof(bool));
                schema.Columns.Add("IsLong", typeof(bool));
                schema.Columns.Add("IsReadOnly", typeof(bool));
                FillSchemaTable(schema);
            }

            return schema;
        }

        /// <summary>
        /// Fills one schema row per result field, using catalog metadata where the base table can
        /// be found. It issues catalog queries on the same connection while this reader is open.
        /// </summary>
        private void FillSchemaTable(DataTable schema)
        {
            //defining the schema property look up tables
            Dictionary<Table, Dictionary<string, Column>> _tableCache
                = new Dictionary<Table, Dictionary<string, Column>>();

            Hashtable _schemaLookup = new Hashtable();
            Hashtable _tableLookup = new Hashtable();

            // Serializes schema building on this reader instance. The lookups above are local, so
            // each call starts with an empty cache.
            lock (this)
            {
                for (short i = 0; i < CurrentRowDescription.NumFields; i++)
                {
                    DataRow schemaRow = schema.NewRow();
                    OscarRowDescription.FieldData fieldData = this.CurrentRowDescription[i];


                    //initialize our objects
                    Column columnCache = null;

                    Table table = new Table(fieldData);

                    // A field with no schema name borrows the one schema recorded so far, but only
                    // when exactly one has been seen. Otherwise it stays empty.
                    if (table.SchemaName == null || table.SchemaName == "")
                    {
                        if (_schemaLookup.Count == 1)
                        {
                            table.SchemaName = (string)_schemaLookup[""];
                        }
                        else
                        {
                            table.SchemaName = "";
                        }
                    }

                    // The same fallback applies to the table name. The lookup keeps only the most
                    // recent table name, because each new name replaces the previous entry.
                    if (table.TableName == null || table.TableName == "")
                    {
                        if (_tableLookup.Count == 1)
                        {
                            table.TableName = (string)_tableLookup[""];
                        }
                        else
                        {
                            table.TableName = "";
                        }
                    }

                    Dictionary<string, Column> columns;

                    //check if this is a table we've already seen
                    if (!_tableCache.ContainsKey(table))
                    {
                        columns = GetColumnsFromTable(table);
                        _tableCache.Add(table, columns);
                    }
                    else
                    {
                        columns = _tableCache[table];
                    }

                    //pull the column information from the cache
                    if (columns.ContainsKey(CurrentRowDescription[i].Name))
                    {
                        columnCache = columns[CurrentRowDescription[i].Name];
                    }

                    // A column found in the catalog gets its key, unique, nullability and
                    // auto-increment flags from the metadata. Otherwise the flags fall back to
                    // conservative defaults further down.
                    if (columnCache != null)
                    {
                        //start populating the schema
                        schemaRow["ColumnName"] = this.GetName(i);
                        // The ordinal written here is one-based, so reader column 0 is reported as
                        // 1.
                        schemaRow["ColumnOrdinal"] = i + 1;

                        if ((CurrentRowDescription[i].TypeModifier != -1)
                            && (CurrentRowDescription[i].TypeInfo != null)
                            && ((CurrentRowDescription[i].TypeInfo.Name == "varchar")
                                || CurrentRowDescription[i].TypeInfo.Name == "bpchar"))
                        {
                            // For varchar and bpchar the modifier holds the declared length plus
                            // 4, so varchar(20) arrives as 24 and reports a size of 20. A modifier
                            // of -1 means no declared length, and the fixed type size is used
                            // instead.
                            schemaRow["ColumnSize"] = CurrentRowDescription[i].TypeModifier - 4;
                        }
                        else if ((CurrentRowDescription[i].TypeModifier != -1)
                          && (CurrentRowDescription[i].TypeInfo != null)
                        && ((CurrentRowDescription[i].TypeInfo.Name == "bit")
                        || CurrentRowDescription[i].TypeInfo.Name == "varbit"))
                        {
                            // For bit and varbit the modifier is the bit length itself, with no
                            // offset to remove.
                            schemaRow["ColumnSize"] = CurrentRowDescription[i].TypeModifier;
                        }
                        else
                        {
                            schemaRow["ColumnSize"] = (int)CurrentRowDescription[i].TypeSize;
                        }

                        if ((CurrentRowDescription[i].TypeModifier != -1)
                            && (CurrentRowDescription[i].TypeInfo != null)
                            && (CurrentRowDescription[i].TypeInfo.Name.ToLower() == "numeric"))
                        {
                            // The type modifier packs precision and scale after a 4 offset:
                            // precision sits in the high 16 bits, scale in the low 16. For
                            // numeric(10,2) the modifier is (10 << 16 | 2) + 4 = 655366, so 655362
                            // >> 16 gives precision 10 and 655362 & 65535 gives scale 2.
                            schemaRow["NumericPrecision"] = ((((CurrentRowDescription[i].TypeModifier - 4) >> 16) & 65535));
                            schemaRow["NumericScale"] = (((CurrentRowDescription[i].TypeModifier - 4) & 65535));
                        }
                        else if ((CurrentRowDescription[i].TypeModifier != -1)
                            && (CurrentRowDescription[i].TypeInfo != null)
                            && (CurrentRowDescription[i].TypeInfo.Name.ToLower() == "lpfloat" ||
                                CurrentRowDescription[i].TypeInfo.Name.ToLower() == "hpfloat"))
                        {
                            // For these float types only the low 16 bits, after the 4 offset,
                            // carry the precision, and scale is always reported as 0.
                            schemaRow["NumericPrecision"] = ((CurrentRowDescription[i].TypeModifier - 4) & 65535);
                            schemaRow["NumericScale"] = (0);
                        }
                        else
                        {
                            schemaRow["NumericPrecision"] = 0;
                            schemaRow["NumericScale"] = 0;

                        }

                        schemaRow["IsUnique"] = columnCache.IsUnique;
                        schemaRow["IsKey"] = columnCache.IsKey;
                        schemaRow["BaseCatalogName"] = table.CatalogName;
                        schemaRow["BaseSchemaName"] = table.SchemaName;

                        if (_schemaLookup.ContainsValue(table.SchemaName) == false)
                        {
                            _schemaLookup.Add("", table.SchemaName);
                        }

                        schemaRow["BaseTableName"] = table.TableName;

                        if (_tableLookup.ContainsValue(table.TableName) == false)
                        {
                            // Removes the old entry first, because a Hashtable throws on a
                            // duplicate key and every entry shares the empty-string key.
                            if (_tableLookup[""] != null)
                            {
                                _tableLookup.Remove("");
                            }
                            _tableLookup.Add("", table.TableName);
                        }

                        schemaRow["BaseColumnName"] = columnCache.Name;
                        schemaRow["DataType"] = this.GetFieldType(i);
                        schemaRow["DataTypeName"] = this.GetDataTypeName(i);
                        schemaRow["AllowDBNull"] = columnCache.NullAble;
                        // ProviderType is left as DBNull when the field has no backend type info.
                        if (CurrentRowDescription[i].TypeInfo != null)
                            schemaRow["ProviderType"] = CurrentRowDescription[i].TypeInfo.Name;
                        // A column counts as aliased when its result name differs ordinally from
                        // its base column name, so a change of case also counts.
                        schemaRow["IsAliased"] = (String.CompareOrdinal((string)schemaRow["ColumnName"], (string)schemaRow["BaseColumnName"]) == 0) ? false : true;
                        schemaRow["IsExpression"] = false;
                        schemaRow["IsIdentity"] = false;
                        schemaRow["IsAutoIncrement"] = columnCache.IsAutoIncrement;
                        schemaRow["IsRowVersion"] = false;
                        schemaRow["IsHidden"] = false;
                        schemaRow["IsLong"] = false;
                        schemaRow["IsReadOnly"] = false;
                    }
                    else
                    {
                        //we were unable to load the column meta-data from the table
                        //for this column, so we just populate what we can
                        schemaRow["ColumnName"] = CurrentRowDescription[i].AliasName;
                        schemaRow["ColumnOrdinal"] = i + 1;
                        if ((CurrentRowDescription[i].TypeModifier != -1)
                            && (CurrentRowDescription[i].TypeInfo != null)
                            && ((CurrentRowDescription[i].TypeInfo.Name == "varchar")
                                || CurrentRowDescription[i].TypeInfo.Name == "bpchar"))
                        {
                            schemaRow["ColumnSize"] = CurrentRowDescription[i].TypeModifier - 4;
                        }
                        else if ((CurrentRowDescription[i].TypeModifier != -1)
                          && (CurrentRowDescription[i].TypeInfo != null)
                        && ((CurrentRowDescription[i].TypeInfo.Name == "bit")
                        || CurrentRowDescription[i].TypeInfo.Name == "varbit"))
                        {
                            schemaRow["ColumnSize"] = CurrentRowDescription[i].TypeModifier;
                        }
                        else
                        {
                            schemaRow["ColumnSize"] = (int)CurrentRowDescription[i].TypeSize;
                        }

                        if ((CurrentRowDescription[i].TypeModifier != -1)
                            && (CurrentRowDescription[i].TypeInfo != null)
                            && (CurrentRowDescription[i].TypeInfo.Name.ToLower() == "numeric"))
                        {
                            // Same unpacking as the matched-column branch: modifier 655366 gives
                            // precision 10 and scale 2.
                            schemaRow["NumericPrecision"] = ((((CurrentRowDescription[i].TypeModifier - 4) >> 16) & 65535));
                            schemaRow["NumericScale"] = (((CurrentRowDescription[i].TypeModifier - 4) & 65535));
                        }
                        else if ((CurrentRowDescription[i].TypeModifier != -1)
                            && (CurrentRowDescription[i].TypeInfo != null)
                            && (CurrentRowDescription[i].TypeInfo.Name.ToLower() == "lpfloat" ||
                                CurrentRowDescription[i].TypeInfo.Name.ToLower() == "hpfloat"))
                        {
                            schemaRow["NumericPrecision"] = ((CurrentRowDescription[i].TypeModifier - 4) & 65535);
                            schemaRow["NumericScale"] = (0);
                        }
                        else
                        {
                            schemaRow["NumericPrecision"] = 0;
                            schemaRow["NumericScale"] = 0;
                        }
                        schemaRow["IsUnique"] = false;
                        schemaRow["IsKey"] = false;
                        schemaRow["BaseCatalogName"] = CurrentRowDescription[i].CatalogName;
                        schemaRow["BaseSchemaName"] = CurrentRowDescription[i].SchemaName;
                        schemaRow["BaseTableName"] = CurrentRowDescription[i].TableName;
                        schemaRow["BaseColumnName"] = CurrentRowDescription[i].Name;
                        schemaRow["DataType"] = this.GetFieldType(i);
                        // Without catalog metadata nullability is unknown, so the column is
                        // reported as allowing nulls. DataTypeName is not set here and stays
                        // DBNull.
                        schemaRow["AllowDBNull"] = true;
                        if (CurrentRowDescription[i].TypeInfo != null)
                            schemaRow["ProviderType"] = CurrentRowDescription[i].TypeInfo.Name;
                        schemaRow["IsAliased"] = (String.CompareOrdinal((string)schemaRow["ColumnName"], (string)schemaRow["BaseColumnName"]) == 0) ? false : true;
                        schemaRow["IsExpression"] = false;
                        schemaRow["IsIdentity"] = false;
                        schemaRow["IsAutoIncrement"] = false;
                        schemaRow["IsRowVersion"] = false;
                        schemaRow["IsHidden"] = false;
                        schemaRow["IsLong"] = false;
                        schemaRow["IsReadOnly"] = false;
                    }

                    schema.Rows.Add(schemaRow);
                }
            }
        }

        /// <summary>
        /// Get the columns for our given table
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private Dictionary<string, OscarDataReader.Column> GetColumnsFromTable(OscarDataReader.Table table)
        {
            Dictionary<string, OscarDataReader.Column> columns = new Dictionary<string, OscarDataReader.Column>();
            {
                // Schema and table names are bound as parameters, never concatenated into the SQL.
                // ORDINAL_POSITION > 0 leaves out columns with non-positive positions.
                // Auto-increment means the default expression contains NEXTVAL(.
                using (OscarCommand colQuery = new OscarCommand(
                    "select COLUMN_NAME AS COL_NAME, " +
                    "ORDINAL_POSITION AS COL_INDEX, " +
                    "COLUMN_DEF AS COL_DEF, " +
                    "CASE WHEN (STRPOS(COLUMN_DEF, 'NEXTVAL(' ) > 0 ) THEN TRUE ELSE FALSE END " +
                        "AS COL_IS_AUTO_INCREMENT, " +
                    "CASE WHEN (NULLABLE=(1)) THEN TRUE ELSE FALSE END " +
                        "AS COL_NULLABLE " +
                    "from INFO_SCHEM.v_sys_columns " +
                    "where TABLE_SCHEM = :schemaName " +
                    "AND TABLE_NAME = :tableName " +
                    "AND ORDINAL_POSITION>0 " +
                    "ORDER BY ORDINAL_POSITION;", InnerConnection))
                {
                    //define our parameters
                    colQuery.Parameters.Add(new OscarParameter("schemaName", OscarDbType.Text)).Value = table.SchemaName;
                    colQuery.Parameters.Add(new OscarParameter("tableName", OscarDbType.Text)).Value = table.TableName;

                    using (OscarDataReader colReader = colQuery.ExecuteReader())
                    {
                        while (colReader.Read())
                        {
                            // NULL catalog values map to fixed fallbacks: an empty name and
                            // default, position -1, and false for both flags.
                            string columnName = (colReader.IsDBNull(0)) ? "" : colReader.GetString(0);
                            Column relColumn = GetColumn(columns, columnName);
                            relColumn.relTable = table;
                            relColumn.ColumnNum = (colReader.IsDBNull(1)) ? (short)-1 : colReader.GetInt16(1);
                            relColumn.ColumnDefault = (colReader.IsDBNull(2)) ? "" : colReader.GetString(2);
                            relColumn.IsAutoIncrement = (!colReader.IsDBNull(3)) && colReader.GetBoolean(3);
                            relColumn.NullAble = (!colReader.IsDBNull(4)) && colReader.GetBoolean(4);
                        }
                    }
                }

                //figure out our key infromation
                KeyLookup keyLookup = GetKeys(table);

                foreach (string primaryName in keyLookup.PrimaryKeys)
                {
                    GetColumn(columns, primaryName).IsKey = true;
                }

                foreach (string primaryName in keyLookup.UniqueColumns)
                {
                    GetColumn(columns, primaryName).IsUnique = true;
                }
            }
            return columns;
        }



        /// <summary>
        /// Returns the key columns of one table, read from the primary-key catalog view.
        /// </summary>
        private KeyLookup GetKeys(OscarDataReader.Table table)
        {
            const string KeyQuery = "select " +
                    "p.COLUMN_NAME, " +
                    "p.PK_NAME " +
                "from INFO_SCHEM.v_sys_primary_keys p " +
                "where p.TABLE_SCHEM = :schemaName and p.TABLE_NAME = :tableName " +
                "order by p.PK_NAME;";

            KeyLookup keyLookup = new KeyLookup();
            using (OscarCommand KeyQ = new OscarCommand(KeyQuery, InnerConnection))
            {
                KeyQ.Parameters.Add(new OscarParameter("schemaName", OscarDbType.VarChar)).Value = table.SchemaName;
                KeyQ.Parameters.Add(new OscarParameter("tableName", OscarDbType.VarChar)).Value = table.TableName;

                // The two columns are read in order 0 then 1, which sequential access requires.
                using (OscarDataReader KeyReader = KeyQ.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult))
                {
                    string curPK = null;
                    string curUniqueConstraint = null;

                    while (KeyReader.Read())
                    {
                        string colName = KeyReader.GetString(0);
                        string name = KeyReader.GetString(1);

                        // Every row's column is recorded as a key, whether its constraint has one
                        // column or several.
                        keyLookup.PrimaryKeys.Add(colName);

                        // This relies on the query's ORDER BY PK_NAME, so that all rows of one
                        // constraint arrive together. A column is marked unique only when its
                        // constraint has exactly one column. The first row of a new group holds
                        // its column as a candidate, and any second row in the same group clears
                        // it.
                        if (name != curPK)
                        {
                            if (curUniqueConstraint != null)
                            {
                                keyLookup.UniqueColumns.Add(curUniqueConstraint);
                            }
                            curUniqueConstraint = colName;
                        }
                        else
                        {
                            curUniqueConstraint = null;
                        }

                        curPK = name;
                    }

                    // Flushes the candidate from the final group, which no later group change
                    // would add.
                    if (curUniqueConstraint != null)
                    {
                        keyLookup.UniqueColumns.Add(curUniqueConstraint);
                    }

                    return keyLookup;
                }
            }

        }

        //user friendly function to return a relevant column object
        private static OscarDataReader.Column GetColumn(Dictionary<string, OscarDataReader.Column> columnMaps, string columnName)
        {
            OscarDataReader.Column column;
            if (!columnMaps.ContainsKey(columnName))
            {
                column = new OscarDataReader.Column(columnName);
                columnMaps.Add(columnName, column);
            }
            else
            {
                column = columnMaps[columnName];
            }

            return column;
        }

        internal virtual void CloseConnection()
        {
            // Only acts when the reader was opened with CloseConnection and the connection is
            // still open. Clearing InnerConnector afterwards turns a later DisposeConnector into a
            // no-op.
            if ((this.Behavior & CommandBehavior.CloseConnection) == CommandBehavior.CloseConnection && InnerConnection != null && InnerConnection.IsOpen)
            {
                InnerConnection.Dispose();
                InnerConnector = null;
            }
        }

        internal void DisposeConnector()
        {
            // Releases the connector and clears its back-reference to this reader, then drops the
            // reader's own reference. A second call does nothing.
            if (InnerConnector != null)
            {
                InnerConnector.Dispose();
                InnerConnector.CurrentDataReader = null;
                InnerConnector = null;
            }
        }

        /// <summary>
        /// Closes the OscarDataReader
        /// object.
        /// </summary>
        public override void Close()
        {
            // Close is idempotent: once the reader is marked disposed, later calls return at once.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (DbCommand != null)
            {
                DbCommand.DbReaderNotDisposed = false;
            }
            // The command was disposed while this reader was still open, so its query plan is
            // released here instead.
            if (DbCommand?.DbCommandDisposed ?? false)
            {
                // DbCommand was already disposed
                DbCommand.DisposeQueryPlan();
            }
            // Dropping the command reference stops any later close path from touching the command
            // again.
            DbCommand = null;
        }


        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Managed disposal goes through Close. The finalizer path repeats the same steps
                // inline, so the command flag is cleared either way.
                if (disposing)
                {
                    Close();
                }
                else
                {
                    _disposed = true;
                    if (DbCommand != null)
                    {
                        DbCommand.DbReaderNotDisposed = false;
                    }
                    if (DbCommand?.DbCommandDisposed ?? false)
                    {
                        // DbCommand was already disposed
                        DbCommand.DisposeQueryPlan();
                    }
                    DbCommand = null;
                }
            }
            // The base class is always called, even when the reader was already closed.
            base.Dispose(disposing);
        }


    }
}
