/*
 * Wraps one physical server connection: it holds the parsed connection settings and hands every
 * protocol step (open, startup, authenticate, query, parse/bind/execute, import) to the object in
 * CurrentStateInstance, which moves from the closed state to the ready state and, during bulk
 * import, to the import state. Open must run first: it starts the session, learns the server
 * encoding and version (cached process-wide per connection string for ten minutes), sends the
 * session SET statements and derives feature flags from the version. Prepared-plan names and their
 * SQL are kept in a per-connector cache guarded by lock(this), the same lock used by Open, Close
 * and import. A background notification thread and user calls share the socket by passing a single
 * AutoResetEvent back and forth as a token, and a count of stop requests decides when that token
 * is taken and returned.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OscarClient;
using System.Security;
using System.Linq;
using System.Net.Sockets;

namespace System.Data.OscarClient
{
    using System;
    using System.Text;
    using System.Data;
    using System.Data.Common;
    using System.Net.Sockets;
    using System.Threading;
    using System.Security.Cryptography;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;

    internal class OscarConnector : IDisposable
    {
        #region 内部类

        /// <summary>
        /// Server facts cached per connection string in ServerVersionMapings, so later opens within
        /// ten minutes can skip the version and encoding queries.
        /// </summary>
        internal class DatabaseInfo
        {
            public string ServerVersion { get; set; }
            public Version Version { get; set; }
            public Encoding Encoding { get; set; }
            /// <summary>
            /// UTC time the entry was read; Open treats the entry as fresh only while now is
            /// earlier than this plus ten minutes.
            /// </summary>
            public DateTime LastUpdated { get; set; }
        }

        /// <summary>
        /// Scope object for a using block: construction pauses the notification thread (taking the
        /// event token on the first nested pause) and Dispose resumes it; InnerConnector is nulled
        /// so a second Dispose does nothing.
        /// </summary>
        internal class NotificationThreadBlock : IDisposable
        {
            protected OscarConnector InnerConnector { get; private set; }

            public NotificationThreadBlock(OscarConnector innerConnector)
            {
                InnerConnector = innerConnector;
                InnerConnector.StopNotificationThread();
            }

            public void Dispose()
            {
                InnerConnector?.ResumeNotificationThread();
                InnerConnector = null;
            }
        }

        /// <summary>
        /// Runs the notification loop on the background thread, pairing the connector with the
        /// state object captured when the thread was added, so responses are parsed by that state.
        /// </summary>
        internal class OscarContextHolder
        {
            private OscarConnector InnerConnector { get; }

            private OscarState State { get; }

            internal OscarContextHolder(OscarConnector connector, OscarState state)
            {
                InnerConnector = connector;
                State = state;
            }

            /// <summary>
            /// Each pass takes the event token, checks that it is still the connector's registered
            /// thread, polls the socket for readable data and, if there is any, resets the mediator
            /// and lets the state process backend responses, then hands the token back. Holding the
            /// token for the whole pass keeps user calls from reading the socket at the same
            /// moment.
            /// </summary>
            internal void ProcessServerMessages()
            {
                try
                {
                    while (true)
                    {
                        // Yields the rest of the time slice so a waiting user thread gets a chance
                        // to take the token between passes.
                        System.Threading.Thread.Sleep(0);
                        InnerConnector._notificationAutoResetEvent.WaitOne();
                        // RemoveNotificationThread clears the thread reference to end this loop.
                        if (InnerConnector._notificationThread != System.Threading.Thread.CurrentThread)
                        {
                            // The token is handed back before returning so the thread doing the
                            // removal can take it again after Join.
                            InnerConnector._notificationAutoResetEvent.Set();
                            return;
                        }
                        // Socket.Poll takes microseconds, so this waits at most 0.1 ms for
                        // incoming data before giving the token up.
                        if (InnerConnector.Socket.Poll(100, SelectMode.SelectRead))
                        {
                            InnerConnector.Mediator.ResetResponses();
                            State.ProcessBackendResponses(InnerConnector);
                        }
                        InnerConnector._notificationAutoResetEvent.Set();
                    }
                }
                catch (System.IO.IOException ie)
                {
                    InnerConnector._notificationException = ie;
                    InnerConnector._notificationAutoResetEvent.Set();
                }
            }
        }

        /// <summary>
        /// One-shot memory of the last prepared request: Add arms it, and TryGetLastRequest hands
        /// back the SQL and plan name once and disarms it, so a second call returns false.
        /// RowDescription is set separately and is not cleared by TryGetLastRequest.
        /// </summary>
        internal class LastRequestCached
        {
            public bool Enabled { get; private set; }

            public string Sql { get; private set; }

            public string PlanName { get; private set; }

            public OscarRowDescription RowDescription { get; set; }

            public void Add(string sql, string name)
            {
                Sql = sql;
                PlanName = name;
                Enabled = true;
            }

            public bool TryGetLastRequest(out string sql, out string name)
            {
                if (Enabled)
                {
                    sql = Sql;
                    name = PlanName;
                    Enabled = false;
                    Sql = null;
                    PlanName = null;
                    return true;
                }
                sql = null;
                name = null;
                return false;
            }
        }

        /// <summary>
        /// Numeric encoding codes as read from the ENCODING column of the system database view;
        /// ParseToEncoding maps them to .NET encodings.
        /// </summary>
        internal enum BackendEncodingType
        {
            SQL_ASCII = 0,
            UTF8 = 6,
            GBK = 30,
            GB18030 = 33,
            UNICODE = 34,
            BIG5 = 29
        }

        #endregion
        #region Fields

        #region 静态变量

        /// <summary>
        /// Process-wide counters advanced with Interlocked; each wraps back to 1 after reaching
        /// Int32.MaxValue (see GetNextId).
        /// </summary>
        private static Int32 InterlockedId = 0;

        private static Int32 InterlockedCursorId = 0;

        private static Int32 InterlockedPlanId = 0;

        /// <summary>
        /// Shared by every connector in the process and keyed by the full connection string,
        /// compared case-insensitively; writes happen under a lock on the dictionary itself.
        /// </summary>
        private static readonly IDictionary<string, DatabaseInfo> ServerVersionMapings = new Dictionary<string, DatabaseInfo>(StringComparer.InvariantCultureIgnoreCase);

        #endregion

        internal Encodings Encodings;

        private Thread _notificationThread;

        /// <summary>
        /// If equal to 0, the notification thread is running
        /// </summary>
        private int _notificationThreadStopCount;

        /// <summary>
        /// Holds exception thrown from the notification thread, to be rethrown on the
        /// user's thread
        /// </summary>
        private Exception _notificationException;

        private OscarTransaction _innerTransaction;

        /// <summary>
        /// AutoResetEvent to signal the notification thread to start sending received
        /// notifications to clients again, after it has been paused.
        /// </summary>

        private readonly AutoResetEvent _notificationAutoResetEvent = new AutoResetEvent(true);

        /// <summary>
        /// Guards Dispose(bool) so the cleanup runs only once, whether reached from Dispose or the
        /// finalizer.
        /// </summary>
        private bool _disposed;

        #endregion
        #region Properties
        internal long Id { get; private set; }

        /// <summary>
        /// Publicly settable; nothing in this class reads it.
        /// </summary>
        public bool RequireReadyForQuery { get; set; } = true;

        private OscarConnectionStringBuilder ConnectionSettings { get; }

        internal bool IsPooled { get; }

        internal bool IsShared { get; }

        internal List<OscarLob> TempLobList { get; } = new List<OscarLob>();

        private OscarQueryPlan QueryPlan { get; }

        internal OscarConnector.LastRequestCached LastRequest { get; }

        #region 连接配置

        internal string ConnectionString { get { return ConnectionSettings.ConnectionString; } }

        #endregion

        internal string Host { get { return ConnectionSettings.Host; } }

        internal int Port { get { return ConnectionSettings.Port; } }

        /// <summary>
        /// Falls back to the user name when no database is given, and both are upper-cased; e.g.
        /// UserName "sysdba" with no Database gives "SYSDBA".
        /// </summary>
        internal string Database { get { return ConnectionSettings.Database?.ToUpper() ?? ConnectionSettings.UserName?.ToUpper(); } }

        internal string UserId { get { return ConnectionSettings.UserName?.ToUpper(); } }

        internal string Password { get { return ConnectionSettings.Password; } }

        internal bool SSL { get { return ConnectionSettings.SSL; } }

        internal SslMode SslMode { get { return ConnectionSettings.SslMode; } }

        internal int ConnectionTimeout { get { return ConnectionSettings.Timeout; } }

        internal int CommandTimeout { get { return ConnectionSettings.CommandTimeout; } }

        internal int FetchSize { get { return ConnectionSettings.FetchSize; } }

        /// <summary>
        /// Only the setting value 1 turns statement rollback on; any other value sends SET
        /// STMT_ROLLBACK = 0 during Open.
        /// </summary>
        internal bool StmtRollBack { get { return ConnectionSettings.StmtRollBack == 1 ? true : false; } }

        internal bool Enlist { get { return ConnectionSettings.Enlist; } }

        internal bool NewSendString { get; private set; } = true;

        public bool UseExtendedTypes { get { return ConnectionSettings.UseExtendedTypes; } }

        internal bool IntegratedSecurity { get { return ConnectionSettings.IntegratedSecurity; } }

        internal AuthenticationMethods AuthenticationMethods { get; }

        internal bool UseObsoleteAnonymousBlock { get { return ConnectionSettings.UseObsoleteAnonymousBlock; } }

        internal bool Keepalived { get { return ConnectionSettings.Keepalived; } }

        internal int KeepaliveTime { get { return ConnectionSettings.KeepaliveWait; } }

        internal int KeepaliveInterval { get { return ConnectionSettings.KeepaliveInterval; } }

        internal bool SpecialFunctionCast { get { return ConnectionSettings.SpecialFunctionCast; } }

        internal int LobPrefetchSize { get { return ConnectionSettings.LobPrefetchSize; } }

        internal string DefaultSchemas { get { return ConnectionSettings.DefaultSchemas; } }

        internal bool WaitSyncRead { get { return ConnectionSettings.WaitSyncRead; } }

        internal bool ThreadSyncRead { get { return ConnectionSettings.ThreadSyncRead; } }

        #endregion

        private ConnectionState ConnectionState { get; set; }

        internal OscarConnection OuterConnection { get; private set; }

        /// <summary>
        /// 通讯流
        /// </summary>
        internal Stream Stream { get; set; }

        /// <summary>
        /// 网络连接对象
        /// </summary>
        internal Socket Socket { get; set; }

        internal System.Version Version { get; private set; }

        internal string ServerVersion { get; private set; }

        internal ServerMajorVersion ServerMajorVersion { get; private set; }

        public bool IsMppConnection { get; internal set; }

        internal bool SupportsPrepare { get; private set; }

        internal ProtocolVersion ProtocolVersion { get; set; }

        public string CursorName { get; set; }

        /// <summary>
        /// True only when no stop request is outstanding; the constructor starts the count at 1, so
        /// a new connector reports false until AddNotificationThread sets it to 0.
        /// </summary>
        internal bool NotificationThreadIsRunning
        {
            get { return _notificationThreadStopCount <= 0; }
        }

        public OscarDataReader CurrentDataReader { get; internal set; }

        internal bool InResponseProcess { get; set; }

        internal bool InImportProcess { get; set; }

        public byte[] QueryId { get; internal set; }

        internal bool IsSlaveNode { get; set; }

        internal byte TransactionStatus { get; set; }

        internal bool IsLsnChanged { get; private set; }

        internal long TransactionLsn { get; set; }

        /// <summary>
        /// While a data reader on this connector is still open, the reported state is Open combined
        /// with Fetching; otherwise the stored state is returned unchanged.
        /// </summary>
        internal ConnectionState State
        {
            get
            {
                if (ConnectionState != ConnectionState.Closed && CurrentDataReader != null && !CurrentDataReader.IsClosed)
                {
                    return ConnectionState.Fetching | ConnectionState.Open;
                }
                return ConnectionState;
            }
        }

        internal bool IsOpened { get { return ConnectionState != ConnectionState.Closed; } }

        internal AuthenticationSASL AuthenticationSASL { get; set; }

        internal bool UseLocator { get; set; }

        internal OscarState CurrentStateInstance { get; set; }

        internal OscarCancelRequest CancelRequestInstance { get; set; }

        internal OscarBackendTypeMapping IdToNameMappings { get; private set; }

        internal OscarMediator Mediator { get; }

        /// <summary>
        /// Hides a transaction that is no longer valid: callers see null both when none was set and
        /// when the stored one has become invalid, while the stored reference itself is kept.
        /// </summary>
        internal OscarTransaction Transaction
        {
            get
            {
                if (!(_innerTransaction?.IsValid ?? false))
                {
                    return null;
                }
                return _innerTransaction;
            }
            set { _innerTransaction = value; }
        }

        /// <summary>
        /// Set by CancelRequest once a cancel has been attempted and reset at the start of each
        /// QueryEnumV2 request.
        /// </summary>
        internal bool CancelRequestCalled { get; private set; }

        #region Constructors

        /// <summary>
        /// Settings must not be null. The connector starts closed, with the closed state object, a
        /// fresh mediator, plan cache and last-request cache, and a stop count of 1 so no
        /// notification thread is treated as running. Id comes from the process-wide wrapping
        /// counter.
        /// </summary>
        public OscarConnector(OscarConnectionStringBuilder connectionSettings, bool pooled, bool shared)
        {
            ConnectionSettings = connectionSettings ?? throw new ArgumentNullException("connectionSettings");
            AuthenticationMethods = ConnectionSettings.AuthenticationMethod.ParseToAuthenticationMethods();
            Id = GetNextId();
            IsPooled = pooled;
            IsShared = shared;
            Encodings = new Encodings();
            ConnectionState = ConnectionState.Closed;
            CurrentStateInstance = OscarClosedState.Instance;
            Mediator = new OscarMediator();
            IdToNameMappings = OscarTypesHelper.CreateAndLoadInitialTypesMapping(this).Clone();
            _notificationThreadStopCount = 1;
            ProtocolVersion = ConnectionSettings.ProtocolType.ToProtocolVersion();
            NewSendString = ConnectionSettings.NewSendString;
            QueryPlan = new OscarQueryPlan();
            LastRequest = new LastRequestCached();
        }
        #endregion

        #region 连接管理
        /// <summary>
        /// 打开物理连接
        /// </summary>
        internal void Open()
        {
            // Reopening a connector that is not closed is refused rather than starting a second
            // session on it.
            if (ConnectionState != ConnectionState.Closed)
            {

                throw new InvalidOperationException(SqlStrings.LogConnectionHadOpened(Id));
            }

            lock (this)
            {
                // Before startup both the frontend and backend encodings are set; the backend one
                // is replaced once the server reports its real encoding below.
                Encodings.SetFrontendEncoding(ConnectionSettings.Encoding);
                Encodings.SetBackendEncoding(Encodings.Local);
                try
                {
                    // Open then Startup run on the closed state object; only after both succeed is
                    // the connector marked open and moved to the ready state, so a failure leaves
                    // it closed.
                    CurrentStateInstance.Open(this);
                    CurrentStateInstance.Startup(this);
                }
                catch (Exception ex)
                {
                    OscarLogger.LogError(ex, "打开物理连接 NUM: {0} 失败", Id);
                    throw;
                }

                OscarLogger.LogDebug("物理连接 NUM: {0} 已打开", Id);

                ConnectionState = ConnectionState.Open;
                CurrentStateInstance = OscarReadyState.Instance;
            }

            try
            {
                // Version is non-null only if an earlier Open on this connector filled it, so the
                // lookup runs once per connector.
                if (Version == null)
                {
                    #region 从数据库读取数据库版本和支持的编码

                    var utcNow = DateTime.UtcNow;

                    DatabaseInfo databaseInfo;

                    // Cache hit example: an entry written at 12:00 UTC is used for opens up to but
                    // not including 12:10; after that both queries run again and the entry is
                    // replaced.
                    if (ServerVersionMapings.TryGetValue(ConnectionString, out databaseInfo) && utcNow < databaseInfo.LastUpdated.AddMinutes(10))
                    {
                        ServerVersion = databaseInfo.ServerVersion;
                        Version = databaseInfo.Version;
                        Encodings.SetBackendEncoding(databaseInfo.Encoding);
                    }
                    else
                    {
                        // The encoding query runs first so the backend encoding is set before
                        // VERSION() is read and stored in the cache entry.
                        using (OscarCommand cmd = new OscarCommand("SELECT ENCODING FROM INFO_SCHEM.V_SYS_DATABASE;", this))
                        {
                            using (OscarDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    // The code read from the server picks the .NET encoding; codes
                                    // not listed in BackendEncodingType fall back to GBK.
                                    Encoding encoding = ParseToEncoding(reader.GetInt32(0));
                                    Encodings.SetBackendEncoding(encoding);
                                }
                            }
                        }

                        using (OscarCommand cmd = new OscarCommand("SELECT VERSION();", this))
                        {
                            using (OscarDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    ServerVersion = reader.GetString(0);
                                    // Only the numeric part extracted from the version text is
                                    // parsed into System.Version, which ProcessServerVersion
                                    // compares against.
                                    Version = new Version(ServerVersion.ExtractServerVersion());
                                    databaseInfo = new DatabaseInfo
                                    {
                                        ServerVersion = ServerVersion,
                                        Version = Version,
                                        Encoding = Encodings.Backend,
                                        LastUpdated = utcNow
                                    };

                                    // Another connector may have stored the same key in the
                                    // meantime, so an existing entry is overwritten instead of
                                    // added, which would throw on a duplicate key.
                                    lock (ServerVersionMapings)
                                    {
                                        if (ServerVersionMapings.ContainsKey(ConnectionString))
                                        {
                                            ServerVersionMapings[ConnectionString] = databaseInfo;
                                        }
                                        else
                                        {
                                            ServerVersionMapings.Add(ConnectionString, databaseInfo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }

                // The client encoding name is derived from the frontend encoding's code page, with
                // UTF8 as the fallback name.
                var encodingName = GetEncodingName(Encodings.Frontend);

                // All session settings are joined into one statement batch and sent in a single
                // round trip through ExecuteBlind below.
                StringBuilder builder = new StringBuilder("SET CLIENT_ENCODING TO '" + encodingName + "';" +
                    "SET AUTOCOMMIT = TRUE;" +
                    "SET DISPLAY_LOBLOCATOR = TRUE;" +
                    //默认线程本地事务隔离级别
                    "SET SESSION CHARACTERISTICS AS TRANSACTION ISOLATION LEVEL READ COMMITTED;");

                //语句级回滚设置
                if (StmtRollBack)
                {
                    builder.Append("SET STMT_ROLLBACK = 1;");
                }
                else
                {
                    builder.Append("SET STMT_ROLLBACK = 0;");
                }

                if (ProtocolVersion >= ProtocolVersion.PROTOCOL_V2)
                {
                    builder.Append("SET NET_DATA_BY_STR = FALSE;SET NET_COMPRESS_SIZE = 0;");
                }

                // LOB_PREFETCH_SIZE is sent only for protocol V4 or later and a non-zero setting;
                // zero leaves the server default, and a negative value stops Open with an
                // exception.
                if (ProtocolVersion >= ProtocolVersion.PROTOCOL_V4 && LobPrefetchSize != 0)
                {
                    if (LobPrefetchSize < 0)
                        throw new OscarException(string.Format("连接配置选项中参数 LOB_PREFETCH_SIZE={0} 值错误", LobPrefetchSize));
                    //优化
                    builder.Append(string.Format("SET LOB_PREFETCH_SIZE={0};", LobPrefetchSize));
                }

                if (!DefaultSchemas.IsNullOrWhiteSpace())
                {
                    // The configured schemas are placed before the user's own schema and PUBLIC in
                    // the search path; e.g. DefaultSchemas "APP" gives SET
                    // SEARCH_PATH=APP,"$USER",PUBLIC;.
                    builder.Append("SET SEARCH_PATH=" + DefaultSchemas + ",\"$USER\",PUBLIC;");
                }

                using (OscarCommand cmd = new OscarCommand(builder.ToString(), this))
                {
                    cmd.ExecuteBlind();
                }

                // Runs last because it depends on Version, which is filled either from the cache
                // or from the VERSION() query above.
                ProcessServerVersion();

            }
            catch
            {
                // Any failure after the physical open closes the connector again before
                // rethrowing, so a half-configured session is never left open.
                Close();
                throw;
            }
        }

        /// <summary>
        /// Derives feature flags from Version. Example: 5.6.2 gives SupportsPrepare true,
        /// VERSION_56 and no locator; 5.5.0 gives VERSION_55 because the bound is inclusive; 5.7.0
        /// or later gives VERSION_57 and turns UseLocator on.
        /// </summary>
        internal void ProcessServerVersion()
        {
            SupportsPrepare = Version >= new Version(5, 3, 0);

            ServerMajorVersion = Version >= new Version(5, 7, 0)
                ? ServerMajorVersion.VERSION_57
                : Version <= new Version(5, 5, 0)
                    ? ServerMajorVersion.VERSION_55
                    : ServerMajorVersion.VERSION_56;

            UseLocator = ServerMajorVersion == ServerMajorVersion.VERSION_57;
        }

        /// <summary>
        /// 设置OscarCommand反向引用本对象
        /// </summary>
        /// <param name="conn"></param>
        internal void SetConnectionValue(OscarConnection conn)
        {
            OuterConnection = conn;
        }

        /// <summary>
        /// 关闭连接对象和清理资源，放回连接缓存池
        /// </summary>
        internal void Close()
        {
            // Errors from the state's own close are swallowed, and the finally block always leaves
            // the connector Closed with the closed state object, so calling Close again is
            // harmless.
            lock (this)
            {
                try
                {
                    if (ConnectionState != ConnectionState.Closed && CurrentStateInstance != null) CurrentStateInstance.Close(this);
                }
                catch { }
                finally
                {
                    ConnectionState = ConnectionState.Closed;
                    CurrentStateInstance = OscarClosedState.Instance;
                }
            }
        }

        /// <summary>
        /// Marks the connector closed without touching CurrentStateInstance or the socket.
        /// </summary>
        internal void StateToClosed()
        {
            ConnectionState = ConnectionState.Closed;
        }

        /// <summary>
        /// The cancel goes over a second, non-pooled, non-shared connector built from the same
        /// settings and carrying this connector's cancel request data, so it does not interfere
        /// with the busy session. That helper connector is always closed, and CancelRequestCalled
        /// is set even when the open or cancel throws.
        /// </summary>
        internal void CancelRequest()
        {
            if (CancelRequestInstance != null)
            {
                OscarConnector connector = new OscarConnector(ConnectionSettings, false, false);
                connector.CancelRequestInstance = CancelRequestInstance;
                try
                {
                    connector.CurrentStateInstance.Open(connector);
                    connector.CurrentStateInstance.CancelRequest(connector);
                }
                finally
                {
                    connector.CurrentStateInstance.Close(connector);
                    connector.ConnectionState = ConnectionState.Closed;
                    CancelRequestCalled = true;
                }
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        internal void ReleaseResources()
        {

        }
        #endregion

        #region 向后台发送指令

        internal void TestConnector()
        {
            CurrentStateInstance.TestConnector(this);
        }

        internal void Query(String queryCommandText)
        {
            CurrentStateInstance.Query(this, queryCommandText);
        }

        internal IEnumerable<IServerResponseObject> QueryEnum(string queryCommandText)
        {
            return CurrentStateInstance.QueryEnum(this, queryCommandText, null, null, 0, null, 0);
        }

        internal IEnumerable<IServerResponseObject> QueryEnumV2(string queryCommandText, object[] m_binds, int[] m_binds_type, int fetchsize, byte[] queryID, int arrayBindCount)
        {
            // A cancel is sent at most once per request.
            CancelRequestCalled = false;
            return CurrentStateInstance.QueryEnum(this, queryCommandText, m_binds, m_binds_type, fetchsize, queryID, arrayBindCount);
        }

        /// <summary>
        /// 用户认证（仅一步）
        /// </summary>
        /// <param name="password"></param>
        internal void Authenticate(string password)
        {
            CurrentStateInstance.Authenticate(this, password);
        }

        internal void ImportData()
        {
            CurrentStateInstance.ImportData(this);
        }

        /// <summary>
        /// Runs the import command under lock(this); on success the connector enters the import
        /// state. Any exception restores the ready state and is not rethrown, so callers learn of
        /// the failure only through InImportProcess being false, which makes SendImportData throw.
        /// </summary>
        internal void BeginImport(String importCommandText)
        {
            lock (this)
            {
                try
                {
                    using (OscarCommand cmd = new OscarCommand(importCommandText, this))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    InImportProcess = true;
                    CurrentStateInstance = OscarImportState.Instance;
                }
                catch (Exception)
                {
                    CurrentStateInstance = OscarReadyState.Instance;
                    InImportProcess = false;
                }
            }
        }

        /// <summary>
        /// Data can be sent only between a successful BeginImport and EndImport.
        /// </summary>
        internal void SendImportData(byte[] importData, int offset, int length)
        {
            lock (this)
            {
                if (!InImportProcess)
                {
                    throw new OscarException("没有开始Import，无法发送Import数据");
                }
                CurrentStateInstance.SendImportData(this, importData, offset, length);
            }
        }

        /// <summary>
        /// Signals the end of import data and returns the affected row count the mediator recorded,
        /// or 0 if none was recorded; the finally block returns the connector to the ready state
        /// even if that signal throws.
        /// </summary>
        internal int EndImport()
        {
            lock (this)
            {
                int affectedCount = 0;
                try
                {
                    CurrentStateInstance.SendImportHandlerDone(this);
                    affectedCount = Mediator.AffectedCountImportData.GetValueOrDefault();
                }
                finally
                {
                    CurrentStateInstance = OscarReadyState.Instance;
                    InImportProcess = false;
                }
                return affectedCount;
            }
        }

        internal void Parse(OscarParse parse)
        {
            CurrentStateInstance.Parse(this, parse);
        }

        internal void Flush()
        {
            CurrentStateInstance.Flush(this);
        }

        internal OscarRowDescription Sync()
        {
            return CurrentStateInstance.Sync(this);
        }

        internal void Bind(OscarBind bind)
        {
            CurrentStateInstance.Bind(this, bind);
        }

        internal void Describe(OscarDescribe describe)
        {
            CurrentStateInstance.Describe(this, describe);
        }

        internal void Execute(OscarExecute execute)
        {
            CurrentStateInstance.Execute(this, execute);
        }

        internal IEnumerable<IServerResponseObject> ExecuteEnum(OscarExecute execute)
        {
            return CurrentStateInstance.ExecuteEnum(this, execute);
        }
        #endregion

        #region 工具方法
        /// <summary>
        /// Unlisted codes, and the UNICODE code, resolve to the GBK encoding.
        /// </summary>
        private static Encoding ParseToEncoding(int encoding)
        {
            switch ((BackendEncodingType)encoding)
            {
                case BackendEncodingType.SQL_ASCII:
                    return System.Text.Encoding.ASCII;
                case BackendEncodingType.UTF8:
                    return System.Text.Encoding.UTF8;
                case BackendEncodingType.GBK:
                    return System.Text.Encoding.GetEncoding("gbk");
                case BackendEncodingType.GB18030:
                    return System.Text.Encoding.GetEncoding("gb18030");
                case BackendEncodingType.UNICODE:
                    return System.Text.Encoding.GetEncoding("gbk");
                case BackendEncodingType.BIG5:
                    return System.Text.Encoding.GetEncoding("big5");
                default:
                    return System.Text.Encoding.GetEncoding("gbk");
            }
        }

        /// <summary>
        /// When the counter already holds Int32.MaxValue, CompareExchange puts it back to 0 so
        /// Increment yields 1 instead of overflowing to a negative value; otherwise it just yields
        /// the next number.
        /// </summary>
        internal static int GetNextId()
        {
            Interlocked.CompareExchange(ref InterlockedId, 0, Int32.MaxValue);
            return Interlocked.Increment(ref InterlockedId);
        }

        internal static int GetNextPlanId()
        {
            Interlocked.CompareExchange(ref InterlockedPlanId, 0, Int32.MaxValue);
            return Interlocked.Increment(ref InterlockedPlanId);
        }

        /// <summary>
        /// Plan names differ by protocol: plan id 7 becomes "A7" above PROTOCOL_V1 and "OC_PN_7"
        /// otherwise.
        /// </summary>
        internal string GetNextPlanName()
        {
            return string.Format(ProtocolVersion > ProtocolVersion.PROTOCOL_V1 ? "A{0}" : "OC_PN_{0}", GetNextPlanId());
        }

        /// <summary>
        /// Reuses the cached name for this exact parsed SQL; on a miss a fresh name is generated
        /// but not stored, and the caller records it later through QueryPlanAdd.
        /// </summary>
        internal string GetPlanName(string parsedSql)
        {
            bool result;
            string planName;
            lock (this)
            {
                result = QueryPlan.TryGetName(parsedSql, out planName);
            }
            return !result ? GetNextPlanName() : planName;
        }

        /// <summary>
        /// All plan cache access below goes through lock(this), the same lock Open, Close and the
        /// import methods use, so cache updates never interleave with them.
        /// </summary>
        internal void QueryPlanAdd(string sql, string name, OscarRowDescription rowdesc)
        {
            lock (this)
            {
                QueryPlan.Add(sql, name, rowdesc);
            }
        }

        internal bool QueryPlanTryRemove(string name)
        {
            lock (this)
            {
                return QueryPlan.TryRemove(name);
            }
        }

        internal int QueryPlanCount
        {
            get
            {
                lock (this)
                {
                    return QueryPlan.Count;
                }
            }
        }

        internal bool QueryPlanTryPop(out string name)
        {
            lock (this)
            {
                return QueryPlan.TryPop(out name);
            }
        }

        internal bool QueryPlanTryGetSql(string name, out string sql)
        {
            lock (this)
            {
                return QueryPlan.TryGetSql(name, out sql);
            }
        }

        internal bool QueryPlanTryGet(string sql, out string name, out OscarRowDescription rowdesc)
        {
            lock (this)
            {
                return QueryPlan.TryGet(sql, out name, out rowdesc);
            }
        }

        internal void QueryPlanClear()
        {
            lock (this)
            {
                QueryPlan.Clear();
            }
        }

        internal static int GetNextCurserId()
        {
            Interlocked.CompareExchange(ref InterlockedCursorId, 0, Int32.MaxValue);
            return Interlocked.Increment(ref InterlockedCursorId);
        }

        /// <summary>
        /// Cursor names share the same wrapping scheme, e.g. id 3 gives "OC_CN_3".
        /// </summary>
        internal static string GetNextCurserName()
        {
            return string.Format("OC_CN_{0}", GetNextCurserId());
        }

        #endregion

        #region Notifications

        internal event NoticeEventHandler Notice;

        internal event NotificationEventHandler Notification;

        /// <summary>
        /// Exceptions thrown by subscribers are swallowed so that a faulty handler cannot stop
        /// server message processing.
        /// </summary>
        internal void FireNotice(OscarError e)
        {
            if (Notice != null)
            {
                try
                {
                    Notice(this, new OscarNoticeEventArgs(e));
                }
                catch { }
            }
        }

        internal void FireNotification(OscarNotificationEventArgs e)
        {
            if (Notification != null)
            {
                try
                {
                    Notification(this, e);
                }
                catch { }
            }
        }

        /// <summary>
        /// Takes the token, clears the thread reference and hands the token back so the loop wakes,
        /// sees it is no longer registered and exits; after Join the token is taken once more and
        /// the stop count is set to 1, leaving the connector in the same not-running state as after
        /// construction.
        /// </summary>
        internal void RemoveNotificationThread()
        {
            _notificationAutoResetEvent.WaitOne();
            // Thread.Abort is not supported on .NET Core: the loop sees the cleared reference and
            // returns, and the token is taken back once it has.
            Thread thread = _notificationThread;
            _notificationThread = null;
            _notificationAutoResetEvent.Set();
            thread.Join();
            _notificationAutoResetEvent.WaitOne();
            _notificationThreadStopCount = 1;
        }

        /// <summary>
        /// The stop count is cleared and the token released before the thread starts, so its first
        /// WaitOne succeeds at once.
        /// </summary>
        internal void AddNotificationThread()
        {
            _notificationThreadStopCount = 0;
            _notificationAutoResetEvent.Set();
            OscarContextHolder holder = new OscarContextHolder(this, CurrentStateInstance);
            _notificationThread = new Thread(new ThreadStart(holder.ProcessServerMessages));
            _notificationThread.IsBackground = true;
            _notificationThread.Start();
        }

        internal NotificationThreadBlock BlockNotificationThread()
        {
            return new NotificationThreadBlock(this);
        }

        /// <summary>
        /// Only the first of nested stop requests takes the token, waiting until the loop finishes
        /// its current pass; later ones just raise the count. A stored notification-thread failure
        /// is rethrown before anything changes.
        /// </summary>
        private void StopNotificationThread()
        {
            if (_notificationException != null)
                throw _notificationException;
            _notificationThreadStopCount++;
            if (_notificationThreadStopCount == 1)
                _notificationAutoResetEvent.WaitOne();
        }

        /// <summary>
        /// The token is handed back only when the last outstanding stop is undone, e.g. two nested
        /// blocks resume the loop only when the outer one is disposed.
        /// </summary>
        private void ResumeNotificationThread()
        {
            _notificationThreadStopCount--;
            if (_notificationThreadStopCount == 0)
                _notificationAutoResetEvent.Set();
        }
        /// <summary>
        /// Encoding does not overload ==, so the shortcut applies only when both arguments are the
        /// same instance; null or empty buffers are returned as they are.
        /// </summary>
        internal static byte[] ConvertEncodingBuffer(Encoding srcEncoding, Encoding desEncoding, byte[] buffer)
        {
            if (srcEncoding == desEncoding || buffer == null || buffer.Length == 0)
                return buffer;
            return System.Text.Encoding.Convert(srcEncoding, desEncoding, buffer);
        }

        /// <summary>
        /// 转换编码名称
        /// </summary>
        /// <param name="encoding"></param>
        /// <returns></returns>
        internal string GetEncodingName(Encoding encoding)
        {
            if (encoding.CodePage == System.Text.Encoding.ASCII.CodePage)
            {
                return "SQL_ASCII";
            }

            if (encoding.CodePage == System.Text.Encoding.GetEncoding("GBK").CodePage)
            {
                return "GBK";
            }
            if (encoding.CodePage == System.Text.Encoding.UTF8.CodePage)
            {
                return "UTF8";
            }
            if (encoding.CodePage == System.Text.Encoding.GetEncoding("gb18030").CodePage)
            {
                return "GB18030";
            }
            if (encoding.CodePage == System.Text.Encoding.Unicode.CodePage)
            {
                return "UNICODE";
            }
            if (encoding.CodePage == System.Text.Encoding.GetEncoding("big5").CodePage)
            {
                return "BIG5";
            }
            return "UTF8";
        }
        #endregion
        #region Cleanup / Disposal

        ///<summary>
        ///Releases the resources used by the <see cref="OscarConnector"/> class.
        ///</summary>
        ///<param name="disposing"><b>True</b> when called from Dispose();
        ///<b>false</b> when being called from the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Close();
                }
                IdToNameMappings = null;
                _disposed = true;
            }
        }

        ///<summary>
        ///Releases the unmanaged resources used by the <see cref="OscarConnector"/> and optionally 
        ///releases the managed resources.
        ///</summary>
        ~OscarConnector()
        {
            Dispose(false);
        }

        ///<summary>
        ///Releases the resources used by the <see cref="OscarConnector"/> class.
        ///</summary>
        public void Dispose()
        {
            // After an explicit dispose the finalizer is suppressed, so Dispose(false) does not
            // run later.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
