/*
 * Bulk-loads rows into one table. The constructor checks that the connection is open, reads the
 * table's column names and types with a zero-row query, finds the table OID when any column is
 * Blob or Clob, and loads per-type converter tables. Callers set values with the typed Set methods
 * or AddRow; each value is converted to its server text form and held per column until EndRow
 * encodes the row as a comma-separated line into an in-memory buffer. ExecuteImport() hands that
 * buffer to an IMPORT command, while the string and Stream overloads import caller-supplied CSV
 * data instead. The row buffer is guarded by a lock on CLASSNAME, and the connector is locked for
 * each import.
 */
using System.Collections.Generic;
using System.IO;

namespace System.Data.OscarClient
{
    /// <summary>
    /// 
    /// </summary>
    internal sealed class OscarImportCommand : IDisposable
    {
        //新增连接对象
        private OscarConnection _theCon;


        //新增字段：当前对象的Connector
        private readonly OscarConnector _theConnector;

        /// <summary>
        /// Collects the rows written by EndRow as encoded CSV bytes until ExecuteImport() swaps it
        /// for a fresh buffer; the writes, the swap and its creation all lock CLASSNAME.
        /// </summary>
        private System.IO.Stream bufferStream;
        /// <summary>
        /// 
        /// </summary>
        private string[] tempFields;
        /// <summary>
        /// 
        /// </summary>
        private OscarDbType[] backEndTypes;

        /// <summary>
        /// 
        /// </summary>
        private bool _isContainLob;

        /// <summary>
        /// 
        /// </summary>
        private string CLASSNAME = "OscarImportCommand";

        /// <summary>
        /// 
        /// </summary>
        public bool IsContainLob
        {
            // Set by GetRowDesc when any column is Blob or Clob. The constructor uses it to decide
            // whether to look up the table OID, and ExecuteImport(OscarConnection) uses it to
            // decide whether another connection is allowed.
            get
            {
                return _isContainLob;
            }
            set { _isContainLob = value; }
        }


        /// <summary>
        /// Capacity in bytes of each BufferedStream made by newBufferStream: 1024 * 600 = 614,400.
        /// Changing BufferSize affects only buffers created afterwards, not the one the constructor
        /// already made.
        /// </summary>
        private int _bufferSize = 1024 * 600;
        /// <summary>
        /// 
        /// </summary>
        private string _schemaName = String.Empty;
        /// <summary>
        /// Comes from the constructor, or from GetTableAndSchemaName when only an OID was given.
        /// </summary>
        private string _tableName = String.Empty;
        /// <summary>
        /// 
        /// </summary>
        private long _tableOid = -1;
        /// <summary>
        /// 列名映射
        /// </summary>
        private IDictionary<string, int> columnNameMap = new Dictionary<string, int>();


        #region OscarNativeTypeInfo Arrays
        /// <summary>
        /// Each array is indexed by the integer value of a column's OscarDbType. The element found
        /// there is the converter from this .NET type to that backend type. InternalBuildMap fills
        /// them once per command.
        /// </summary>
        private OscarNativeTypeInfo[] StringDicArray;

        private OscarNativeTypeInfo[] IntDicArray;

        private OscarNativeTypeInfo[] BigIntDicArray;

        private OscarNativeTypeInfo[] SmallIntDicArray;

        private OscarNativeTypeInfo[] BooleanDicArray;

        private OscarNativeTypeInfo[] ByteArrayDicArray;

        private OscarNativeTypeInfo[] CharDicArray;

        private OscarNativeTypeInfo[] DateTimeDicArray;

        private OscarNativeTypeInfo[] DecimalDicArray;

        private OscarNativeTypeInfo[] DoubleDicArray;

        private OscarNativeTypeInfo[] FloatDicArray;

        private OscarNativeTypeInfo[] StreamDicArray;


        private OscarNativeTypeInfo[] SByteDicArray;

        private OscarNativeTypeInfo[] ObjectDicArray;

        #endregion

        #region PublicFiels
        /// <summary>
        /// 
        /// </summary>
        public OscarConnection Connection
        {
            get
            {
                return _theCon;
            }
        }

        internal OscarConnector Connector
        {
            get
            {
                return _theConnector;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public int BufferSize
        {
            get
            {
                return _bufferSize;
            }
            set { _bufferSize = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        private Stream newBufferStream
        {
            get
            {
                // Each read creates a new, empty in-memory buffer, so callers must keep the
                // instance they get rather than read the property again.
                return new BufferedStream(new MemoryStream(), BufferSize);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        internal string TableName
        {
            get
            {
                // Only the schema is upper-cased. For example, schema "sales" and table "Orders"
                // give "SALES.Orders". With no schema, the bare table name is used as is.
                if (String.IsNullOrWhiteSpace(_schemaName))
                    return _tableName;
                else
                    return _schemaName.ToUpper() + "." + _tableName;
            }
        }
        #endregion

        /// <summary>
        /// 根据模式名和表名创建导入命令
        /// </summary>
        /// <param name="Connection"></param>
        /// <param name="SchemaName"></param>
        /// <param name="TableName"></param>
        public OscarImportCommand(OscarConnection Connection, string SchemaName, string TableName)
            : this(Connection, SchemaName, TableName, -1)
        {

        }
        /// <summary>
        /// 根据表OID创建导入命令
        /// </summary>
        /// <param name="Connection"></param>
        /// <param name="TableOid"></param>
        public OscarImportCommand(OscarConnection Connection, long TableOid)
            : this(Connection, null, null, TableOid)
        {

        }
        /// <summary>
        /// 根据表名创建导入命令：当前连接为searchPath
        /// </summary>
        /// <param name="Connection"></param>
        /// <param name="TableName"></param>
        public OscarImportCommand(OscarConnection Connection, string TableName)
            : this(Connection, null, TableName, -1)
        {

        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="Connection"></param>
        /// <param name="SchemaName"></param>
        /// <param name="TableName"></param>
        /// <param name="TableOid"></param>
        private OscarImportCommand(OscarConnection Connection, string SchemaName, string TableName, long TableOid)
        {
            //新增连接对象
            _theCon = Connection;
            // All catalog queries and the default import go through this connector;
            // ExecuteImport(OscarConnection) is the only path that uses another one.
            _theConnector = Connection.InnerConnector;
            _schemaName = SchemaName;
            _tableName = TableName;
            // The name-based constructors pass -1. A positive OID with no names lets GetRowDesc
            // fill in the names from the catalog.
            _tableOid = TableOid;
            //检查当前数据库是否联通
            CheckConnectionState();

            //设置缓存       
            lock (CLASSNAME)
            {
                // Created under the same lock that EndRow and the buffer swap use.
                bufferStream = newBufferStream;
            }

            //获取表名、oid、列名
            GetRowDesc();//连接有可能已关闭

            //获取表OID（如果存在）.用于处理大对象
            if (TableOid < 0 && _isContainLob)
            {
                // Must follow GetRowDesc, which is what sets _isContainLob. The OID is needed only
                // for LOB columns, whose converted values carry it through OscarImportParamInfo.
                GetTableOid();
            }

            // Runs last. Every Set method indexes these arrays, so values can be set only after
            // construction completes.
            InternalBuildMap();
        }

        /// <summary>
        /// 获取表描述；存在lob对象（isContainLob），则获取对应的命名空间和OID
        /// </summary>
        /// <returns></returns>
        private void GetRowDesc()
        {
            // An OID-only command has no name yet. Its OID must be positive; for example, 0 with
            // no name is reported as a missing table.
            if (String.IsNullOrWhiteSpace(TableName))
            {
                if (_tableOid > 0)
                {
                    GetTableAndSchemaName();
                }
                else
                {
                    throw new OscarException("The table is not exist");
                }
            }

            // limit 0 returns no rows but still yields the row description, giving the column
            // count, names and types without reading any data.
            using (OscarCommand command = new OscarCommand("select * from " + TableName + " limit 0", _theConnector))
            {
                using (OscarDataReader rdr = command.ExecuteReader())
                {
                    int fieldcount = rdr.CurrentRowDescription.NumFields;
                    // tempFields holds one converted string per column for the row being built.
                    // Its length fixes how many fields EndRow writes per line.
                    tempFields = new string[fieldcount];
                    backEndTypes = new OscarDbType[fieldcount];
                    for (int ii = 0; ii < fieldcount; ++ii)
                    {
                        backEndTypes[ii] = rdr.CurrentRowDescription[ii].TypeInfo.OscarDbType;
                        // Maps each column name to its zero-based index. Dictionary.Add throws if
                        // two columns report the same name, and lookups with the default string
                        // comparer are case-sensitive.
                        columnNameMap.Add(rdr.CurrentRowDescription[ii].Name, ii);
                        if (backEndTypes[ii] == OscarDbType.Blob || backEndTypes[ii] == OscarDbType.Clob)
                        {
                            // A single Blob or Clob column is enough to mark the table as holding
                            // LOBs.
                            _isContainLob = true;
                        }
                    }
                }
            }



        }
        /// <summary>
        /// 从系统表根据表名和模式名获取OID
        /// </summary>
        /// <returns></returns>
        private long GetTableOid()
        {
            long tableOidTemp = -1;
            // Names are upper-cased and their single quotes doubled before going into the literal;
            // for example, O'Neil becomes 'O''NEIL'. Only rows with RELKIND 'r' match.
            string sql = "SELECT C.OID FROM INFO_SCHEM.SYS_CLASS C, INFO_SCHEM.SYS_NAMESPACE N " +
                " WHERE C.RELNAME='" + _tableName.ToUpper().Replace("'", "''") + "' AND C.RELKIND='r' AND " +
                " N.NSPNAME=";
            if (_schemaName != null)
            {
                sql += "'" + _schemaName.ToUpper().Replace("'", "''") + "'";
            }
            else
            {
                // Without a schema, the namespace name is compared with CURRENT_USER, the name of
                // the logged-in user.
                sql += " CURRENT_USER ";
            }
            sql += " AND  C.RELNAMESPACE=N.OID";

            using (OscarCommand command = new OscarCommand(sql, _theCon))
            {
                tableOidTemp = Convert.ToInt64(command.ExecuteScalar());
            }

            if (-1 != tableOidTemp)
            {
                _tableOid = tableOidTemp;
            }
            else
            {
                throw new OscarException("The table named" + TableName + " is not exist");
            }

            return tableOidTemp;
        }
        /// <summary>
        /// 根据表OID获取模式名和表名
        /// </summary>
        private void GetTableAndSchemaName()
        {
            // Joins the class and namespace catalogs to turn the stored OID back into the schema
            // and table names that TableName combines.
            string sql = "select nspname, relname from INFO_SCHEM.sys_class, INFO_SCHEM.sys_namespace where "
                    + "sys_class.relnamespace = sys_namespace.oid and sys_class.oid = ";

            if (_tableOid < 0)
            {
                throw new OscarException(string.Format("The table OID {0} is not exist", _tableOid));
            }

            // The OID is appended as a bare number, not as a quoted literal.
            sql += _tableOid.ToString();

            using (OscarCommand command = new OscarCommand(sql, _theCon))
            {
                using (OscarDataReader rdr = command.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        // Overwrites the null names given by the OID constructor with the catalog
                        // values; the first row wins.
                        _schemaName = Convert.ToString(rdr[0]);
                        _tableName = Convert.ToString(rdr[1]);
                    }
                    else
                    {
                        throw new OscarException(string.Format("The table OID {0} is not exist", _tableOid));
                    }

                }

            }

            return;
        }

        /// <summary>
        /// 根据Lob的OSCAR数据类型，转换为对应的OSCAR格式；主要针对Lob的处理
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        internal string ConvertToBackend(int columnIndex, object x, OscarNativeTypeInfo TypeInfo)
        {
            OscarImportParamInfo paramInfo = null;
            // Only LOB columns get a parameter info, carrying the table OID and column position to
            // the converter. Every other type passes null.
            if (TypeInfo.OscarDbType == OscarDbType.Blob || TypeInfo.OscarDbType == OscarDbType.Clob)
            {
                // The long OID is narrowed to int here. The column index stays zero-based, and
                // OscarImportParamInfo shifts it to one-based.
                paramInfo = new OscarImportParamInfo((int)_tableOid, columnIndex);
            }
            return ConvertToBackendInternal(columnIndex, x, TypeInfo, paramInfo);
        }
        /// <summary>
        /// 根据Lob的OscarDbType,将目标类型写入sql
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="x"></param>
        /// <param name="TypeInfo"></param>
        /// <param name="ParamInfo"></param>
        /// <returns></returns>
        private string ConvertToBackendInternal(int columnIndex, object x, OscarNativeTypeInfo TypeInfo, OscarImportParamInfo ParamInfo)
        {
            object backValue = null;
            string temp = null;
            if (TypeInfo != null)
            {
                // Conversion runs against _theCon, not against the connector used by a later
                // import. This is why ExecuteImport(OscarConnection) refuses a different
                // connection for LOB tables.
                backValue = TypeInfo.ConvertToBackend(x, forExecuteNonQuery: false, conn: _theCon,paramInfo: ParamInfo);
            }
            else
            {
                throw new OscarException("Can not find the Convert Method from currunt type to OscarDbType " + TypeInfo.Name);
            }
            // A string result is used as is, a LOB result contributes only its locator text, and
            // any other value falls back to ToString().
            if (backValue is string)
            {
                temp = (string)backValue;
            }
            else if (backValue is OscarLob)
            {
                temp = ClearLocatorString(((OscarLob)backValue).Lob_insert_string);
            }
            else
            {
                temp = backValue.ToString();
            }
            return temp;
        }

        /// <summary>
        /// 用户提交的查询中包含lob定位符则可以调用此方法
        /// </summary>
        /// <param name="Lob_insert_string"></param>
        /// <returns></returns>
        private string ClearLocatorString(string Lob_insert_string)
        {
            // Splits on both parentheses and takes the piece after the first '('. For example,
            // "f(123)" splits into "f", "123", "" and yields "123". The string must contain '(' or
            // the index fails.
            string[] rStrings = Lob_insert_string.Split('(', ')');
            return rStrings[1];
        }
        /// <summary>
        /// 检查当前数据库是否连通
        /// </summary>
        private void CheckConnectionState()
        {
            // Rejects both a missing connector and a closed one before any catalog query is sent.
            if (this.Connector == null || this.Connector.State == ConnectionState.Closed)
                throw new InvalidOperationException(string.Format("The Connection is not open.(Waring:The Connection you give to the construct should be open first!)"));
        }
        /// <summary>
        /// 预先分配好OscarNativeTypeInfo类型的数组，避免频繁申请空间
        /// </summary>
        private void InternalBuildMap()
        {
            // Each call fetches the converter array for one .NET type; the Set methods later index
            // it by a column's backend type.
            StringDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(string));

            IntDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(int));

            BigIntDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(long));

            SmallIntDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(short));

            BooleanDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(bool));

            ByteArrayDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(byte[]));

            CharDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(char));

            DateTimeDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(DateTime));

            DecimalDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(decimal));

            DoubleDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(double));

            FloatDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(float));

            StreamDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(Stream));

            SByteDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(sbyte));

            ObjectDicArray = OscarTypesHelper.TryGetDbTypeInfoArray(typeof(object));
        }

        #region Set Methods
        /// <summary>
        /// 导入数据的方法，可以用于测试
        /// </summary>
        /// <param name="fields"></param>
        public void AddRow(params object[] fields)
        {
            // The position in fields is the column index, and null becomes an empty field through
            // SetDBNull. Columns beyond fields.Length keep the null left by the previous EndRow's
            // ClearColumns.
            for (int ii = 0; ii < fields.Length; ++ii)
            {
                if (fields[ii] != null)
                {
                    this.SetObject(ii, fields[ii]);
                }
                else
                {
                    this.SetDBNull(ii);
                }
            }
            // Writes the row and clears every column, so each AddRow starts from a blank row.
            EndRow();
        }

        private void SetObjectInternal(int ColumnIndex, object x)
        {
            // Type tests pick the typed setter, and the first test that matches wins. A value of a
            // type that none of them match, such as ushort, throws OscarException.
            if (x is int)

                SetInt(ColumnIndex, (int)x);

            else if (x is byte[])

                SetByteArray(ColumnIndex, (byte[])x);

            else if (x is char)

                SetChar(ColumnIndex, (char)x);

            else if (x is bool)

                SetBool(ColumnIndex, (bool)x);

            else if (x is Stream)

                SetLob(ColumnIndex, (System.IO.Stream)x);

            else if (x is string)

                SetString(ColumnIndex, (string)x);

            else if (x is short)

                SetSmallInt(ColumnIndex, (short)x);

            else if (x is long)

                SetBigInt(ColumnIndex, (long)x);

            else if (x is DateTime)

                SetDateTime(ColumnIndex, (DateTime)x);

            else if (x is decimal)

                SetDecimal(ColumnIndex, (decimal)x);

            else if (x is float)

                SetFloat(ColumnIndex, (float)x);

            else if (x is double)

                SetDouble(ColumnIndex, (double)x);

            else if (x is sbyte)

                SetDouble(ColumnIndex, (sbyte)x);

            else
                throw new OscarException("Maybe input the wrong DBType or The provider bugs");
        }
        /// <summary>
        /// 根据名称获取列序号
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public int GetOrdinal(string Name)
        {
            int tempOridinal = -1;
            this.columnNameMap.TryGetValue(Name, out tempOridinal);
            return tempOridinal;

        }

        /// <summary>
        /// 此方法会根据当前服务端数据库的编码自动将参数x转换成正确编码形式，所以字符串不要调用此方法。
        /// </summary>
        /// <param name="x"></param>
        public void SetInt(int ColumnIndex, int x)
        {
            // The converter is looked up by this column's backend type. A column index outside the
            // table's column count throws IndexOutOfRangeException from backEndTypes.
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, IntDicArray[(int)backEndTypes[ColumnIndex]]);
        }


        /// <summary>
        /// 此方法会根据当前服务端数据库的编码自动将参数x转换成正确编码形式，所以字符串不要调用此方法。
        /// </summary>
        /// <param name="x"></param>
        public void SetByteArray(int ColumnIndex, byte[] x)
        {
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, ByteArrayDicArray[(int)backEndTypes[ColumnIndex]]);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        public void SetChar(int ColumnIndex, char x)
        {
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, CharDicArray[(int)backEndTypes[ColumnIndex]]);
        }

        /// <summary>
        /// 执行之前，会动态判定类型，自动选择调用相应的从.NET类型到OscarDbType的转换方法，然后再进行数据格式化，效率低于其他方法
        /// </summary>
        /// <param name="x"></param>
        public void SetObject(int ColumnIndex, object x)
        {
            this.SetObjectInternal(ColumnIndex, x);
        }

        /// <summary>
        /// 适用于Blob和Clob
        /// </summary>
        /// <param name="x"></param>
        public void SetLob(int ColumnIndex, byte[] x)
        {
            // Uses the same converter table as SetByteArray; the column's backend type decides
            // whether the result becomes a LOB locator.
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, ByteArrayDicArray[(int)backEndTypes[ColumnIndex]]);
        }
        /// <summary>
        /// 适用于Blob。此方法效率最高
        /// </summary>
        /// <param name="x"></param>
        public void SetLob(int ColumnIndex, Stream x)
        {
            // Converts through the Stream converter chosen by the column's backend type.
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, StreamDicArray[(int)backEndTypes[ColumnIndex]]);
        }

        /// <summary>
        /// 适用于Clob
        /// </summary>
        /// <param name="x"></param>
        public void SetLob(int ColumnIndex, string x)
        {
            // Uses the same string converter table as SetString; only the column's backend type
            // distinguishes a Clob.
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, StringDicArray[(int)backEndTypes[ColumnIndex]]);
        }


        /// <summary>
        /// 此方法会根据当前服务端数据库的编码自动将参数x转换成正确编码形式，所以字符串不要调用此方法。
        /// </summary>
        /// <param name="x"></param>
        public void SetBool(int ColumnIndex, bool x)
        {
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, BooleanDicArray[(int)backEndTypes[ColumnIndex]]);
        }

        /// <summary>
        /// 此方法会根据当前服务端数据库的编码自动将参数x转换成正确编码形式，所以字符串不要调用此方法。
        /// </summary>
        /// <param name="x"></param>
        public void SetSmallInt(int ColumnIndex, short x)
        {
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, SmallIntDicArray[(int)backEndTypes[ColumnIndex]]);
        }

        /// <summary>
        /// 此方法会根据当前服务端数据库的编码自动将参数x转换成正确编码形式，所以字符串不要调用此方法。
        /// </summary>
        /// <param name="x"></param>
        public void SetBigInt(int ColumnIndex, long x)
        {
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, BigIntDicArray[(int)backEndTypes[ColumnIndex]]);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        public void SetDateTime(int ColumnIndex, DateTime x)
        {
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, DateTimeDicArray[(int)backEndTypes[ColumnIndex]]);
        }

        /// <summary>
        /// 此方法会根据当前服务端数据库的编码自动将参数x转换成正确编码形式，所以字符串不要调用此方法。
        /// </summary>
        /// <param name="x"></param>
        public void SetDecimal(int ColumnIndex, decimal x)
        {
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, DecimalDicArray[(int)backEndTypes[ColumnIndex]]);
        }

        /// <summary>
        /// 此方法会根据当前服务端数据库的编码自动将参数x转换成正确编码形式，所以字符串不要调用此方法。
        /// </summary>
        /// <param name="x"></param>
        public void SetFloat(int ColumnIndex, float x)
        {
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, FloatDicArray[(int)backEndTypes[ColumnIndex]]);
        }

        /// <summary>
        /// 此方法会根据当前服务端数据库的编码自动将参数x转换成正确编码形式，所以字符串不要调用此方法。
        /// </summary>
        /// <param name="x"></param>
        public void SetDouble(int ColumnIndex, double x)
        {
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, DoubleDicArray[(int)backEndTypes[ColumnIndex]]);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        public void SetString(int ColumnIndex, string x)
        {
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, StringDicArray[(int)backEndTypes[ColumnIndex]]);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="x"></param>
        public void SetSByte(int ColumnIndex, sbyte x)
        {
            tempFields[ColumnIndex] = this.ConvertToBackend(ColumnIndex, x, SByteDicArray[(int)backEndTypes[ColumnIndex]]);
        }

        /// <summary>
        /// 
        /// </summary>
        public void SetDBNull(int ColumnIndex)
        {
            // A null field is written as nothing between the commas in EndRow.
            tempFields[ColumnIndex] = null;
        }

        /// <summary>
        /// 
        /// </summary>
        public void EndRow()
        {
            //加锁，同一行内数据的内容会同步
            lock (CLASSNAME)
            {
                // Each field is encoded with the connector's encodings and followed by an ASCII
                // comma (44); the last field also gets a line feed (10). For example, a
                // three-column row "a", null, "c" becomes a,,c, followed by a newline.
                for (int ii = 0; ii < tempFields.Length; ii++)
                {
                    byte[] bytes = OscarUtil.String2ByteArray(this.Connector.Encodings, tempFields[ii]);
                    if (tempFields[ii] != null)
                    {
                        bufferStream.Write(bytes, 0, bytes.Length);
                    }
                    if (ii == tempFields.Length - 1)
                    {
                        bufferStream.WriteByte((byte)44);
                        bufferStream.WriteByte((byte)10);
                    }
                    else
                    {
                        bufferStream.WriteByte((byte)44);
                    }
                }
            }
            // Resets every column to null so the next row starts empty.
            ClearColumns();
        }

        /// <summary>
        /// 
        /// </summary>
        private void ClearColumns()
        {
            if (tempFields == null)
            {
                return;
            }
            for (int ii = 0; ii < tempFields.Length; ++ii)
            {
                SetDBNull(ii);
            }
        }
        #endregion


        /// <summary>
        /// 
        /// 调用该方法仅仅能处理CSV格式的数据，请确认你提供的Stream是该格式的流，否则行为不可预料
        /// 
        /// 该方法会自动根据客户端和服务端的字符集编码进行转换。
        /// 但是客户端用string类型表示大对象时，总是按照UTF-8编码进行的转换，商业OSCAR也是如此。
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int ExecuteImport(string data)
        {
            int rowAffected = 0;
            // The caller's string is encoded into its own fresh buffer, which is disposed after
            // the import. Rows collected by EndRow are left untouched.
            using (System.IO.Stream newBufferStream = this.newBufferStream)
            {
                try
                {
                    byte[] bytes = OscarUtil.String2ByteArray(this.Connector.Encodings, data);
                    newBufferStream.Write(bytes, 0, bytes.Length);
                    newBufferStream.Flush();
                    // After writing, the position sits at the end; rewinding lets the import read
                    // from the first byte.
                    newBufferStream.Position = 0;
                    rowAffected = this.ExecuteImport(newBufferStream);
                }
                catch (Exception ex)
                {
                    throw;
                }
            }

            return rowAffected;

        }

        /// <summary>
        /// 
        /// 调用该方法仅仅能处理CSV格式的数据，请确认你提供的Stream是该格式的流，否则行为不可预料
        /// 应用程序负责打开和关闭输入流
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int ExecuteImport(System.IO.Stream data)
        {
            // Sends the caller's stream as is and leaves it open. Rows buffered by EndRow are not
            // included.
            return ExecuteImportInner(this.Connector , data);
        }

        private int ExecuteImportInner(OscarConnector connector, System.IO.Stream data)
        {
            int rowAffected = 0;
            if (connector == null || connector.State == ConnectionState.Closed)
                throw new InvalidOperationException("The Connection is not open.");
            // The SQL text is only IMPORT plus the qualified table name; the data itself travels
            // through the mediator's ImportStream.
            string sql = string.Format("IMPORT {0}", this.TableName);
            try
            {
                // Locking the connector keeps another command on the same connector from changing
                // the shared Mediator state (ImportStream, responses, affected count) during the
                // import.
                lock (connector)
                {
                    connector.Mediator.ImportStream = data;
                    connector.Mediator.ResetResponses();

                    // Enumerating every response drives the exchange to its end, disposing those
                    // that are disposable. The affected count is read only afterwards.
                    foreach (IServerResponseObject responseObj in connector.QueryEnum(sql))
                    {
                        if (responseObj is IDisposable)
                        {
                            ((IDisposable) responseObj).Dispose();
                        }
                    }
                    string log = SqlStrings.LogResponseCompleted("ExecuteImportInner", connector?.Id);
                    OscarLogger.LogDebug(log);
                    connector?.OuterConnection?.BenchmarkWatch?.Mark(log,  "ExecuteImportInner", "d:\\jenkins_slave\\workspace\\publish_oscarware_provider\\label\\publish_win64\\src\\Oscar\\OscarImportCommand.cs", 789);

                    // A missing count yields 0.
                    rowAffected = connector.Mediator.AffectedCountImportData.GetValueOrDefault();
                }



            }
            catch (System.IO.IOException ex)
            {
                // I/O failures are reported as a broken connection, and any other failure as a
                // probable data-format error.
                throw new OscarException("Abnormal connection!", ex);
            }
            catch (Exception ex)
            {
                throw new OscarException("Import data failed,maybe the data's format is not correct!" + ex.Message);
            }
            return rowAffected;
        }

        private int ExecuteImportInner(OscarConnector connector)
        {
            int rowAffected = 0;
            System.IO.Stream tempStream = null;
            // Swapping under the same lock as EndRow gives the filled buffer to this import, while
            // new rows go into a fresh buffer.
            lock (CLASSNAME)
            {
                tempStream = this.bufferStream;
                this.bufferStream = newBufferStream;
            }

            try
            {
                // Flush pushes the BufferedStream contents into the underlying memory stream, and
                // the stream is then rewound to its start.
                tempStream.Flush();
                tempStream.Position = 0;
                rowAffected = ExecuteImportInner(connector, tempStream);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // The taken buffer is closed whether the import succeeds or fails, so the rows of
                // a failed import are not kept for a retry.
                if (tempStream != null)
                {
                    try
                    {
                        tempStream.Close();
                    }
                    finally
                    {
                        tempStream.Dispose();

                    }
                }
            }

            return rowAffected;
        }

        /// <summary>
        /// 调用该方法仅仅能处理CSV格式的数据，请确认你提供的Stream是该格式的流，否则行为不可预料
        /// </summary>
        /// <returns></returns>
        public int ExecuteImport()
        {
            // Imports every row ended since construction or since the previous ExecuteImport()
            // call, through the command's own connector.
            return ExecuteImportInner(this.Connector);
        }

        /// <summary>
        /// 创建对象时的连接与导入时的连接不一致，
        /// 如果本次导入的表中含有Lob对象，则需要调用此重载方法
        /// </summary>
        /// <returns></returns>
        public int ExecuteImport(OscarConnection conn)
        {
            // LOB values were converted with the construction connection, so a LOB table may be
            // imported only through that same connection. Other tables accept any open connection.
            if (_isContainLob && conn != this.Connection)
            {
                throw new OscarException("Can't import data to a table that has a LOB column with a new connection");
            }

            return ExecuteImportInner(conn.InnerConnector);
        }


        public void Dispose()
        {
            // Afterwards bufferStream is null, so EndRow and ExecuteImport() can no longer be used
            // on this object.
            if (this.bufferStream != null)
            {
                this.bufferStream.Dispose();
                this.bufferStream = null;
            }
        }
    }
}
