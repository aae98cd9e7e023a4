/*
 * Parses, normalises and type-checks connection string settings for the Oscar client on top of
 * DbConnectionStringBuilder. Every read or write goes through the string indexer, whether it comes
 * from a typed property, the Keywords indexer or connection-string parsing. That indexer maps the
 * key or one of its aliases to a Keywords value with GetKey, turns it into an upper-case canonical
 * name with GetKeyName, and converts the value with ConvertValue before storing it in the base
 * dictionary. Defaults live in the static DefaultMaps table filled by the static constructor, and
 * Clear resets each listed keyword to a configured value or that default. Typed getters can then
 * cast the stored object directly, because ConvertValue already gave it the matching type.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace System.Data.OscarClient
{
    public sealed class OscarConnectionStringBuilder : DbConnectionStringBuilder
    {
        /// <summary>
        /// Built-in default for each keyword, filled once by the static constructor. Clear walks
        /// its keys, so a keyword with no entry here gets no value from Clear, and GetDefaultValue
        /// throws KeyNotFoundException for it; Keywords.IgnoreArg is one such keyword.
        /// </summary>
        private static readonly Dictionary<Keywords, object> DefaultMaps = new Dictionary<Keywords, object>();

        /// <summary>
        /// Holds the exact text passed to the string constructor, and only Clone reads it. Nothing
        /// else assigns it, so after the parameterless constructor it stays null, and later edits
        /// through properties or the indexer do not change it.
        /// </summary>
        private string OriginalConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Calls the overridden Clear, so a new builder starts with every DefaultMaps keyword
        /// filled from configuration or from the built-in default.
        /// </summary>
        public OscarConnectionStringBuilder() => Clear();

        public OscarConnectionStringBuilder(string connectionString)
        {
            // Saved before parsing so Clone can rebuild the builder from the same text.
            OriginalConnectionString = connectionString;
            // The base setter clears first, through this class's Clear, and then assigns each
            // parsed pair through the overridden string indexer. As a result, keys missing from
            // the text keep their defaults, aliases such as "Server" land under their canonical
            // name HOST, each value is converted and checked, and an unknown key throws
            // ArgumentException from GetKey.
            ConnectionString = connectionString;
        }

        /// <summary>
        /// The copy is parsed again from the constructor's text, not from this builder's current
        /// entries. A value changed through a property after construction therefore does not appear
        /// in the clone.
        /// </summary>
        public OscarConnectionStringBuilder Clone()
            => new OscarConnectionStringBuilder(OriginalConnectionString);

        /// <summary>
        /// Inclusive upper bound that ConvertValue applies to MaxPoolSize. With the default of
        /// 1000, a setting of 1024 passes and 1025 throws ArgumentOutOfRangeException.
        /// </summary>
        private const int POOL_SIZE_LIMIT = 1024;

        /// <summary>
        /// Inclusive upper bound for Timeout in ConvertValue, so 0 through 1024 are accepted; the
        /// default of 15 is well inside it.
        /// </summary>
        private const int TIMEOUT_LIMIT = 1024;

        /// <summary>
        /// Accepts either an SslMode value, which is returned as is, or anything whose text names
        /// an SslMode member in any letter case, so "disable" and "DISABLE" both give
        /// SslMode.Disable. Text that matches no member makes Enum.Parse throw ArgumentException,
        /// which ConvertValue does not catch.
        /// </summary>
        private static SslMode ToSslMode(object value)
        {
            if (value is SslMode sslMode)
            {
                return sslMode;
            }
            return (SslMode)Enum.Parse(typeof(SslMode), value.ToString(), ignoreCase: true);
        }

        /// <summary>
        /// Converts the value and checks it against an inclusive range; key is the canonical name,
        /// used in the message and as the parameter name. With min 0 and max 1024, "2000" throws
        /// the max message, "-1" throws the min message and "30" returns 30. A null value converts
        /// to 0, while non-numeric text makes Convert.ToInt32 throw FormatException before any
        /// range check.
        /// </summary>
        private static int ToInt32(object value, int min, int max, string key)
        {
            int ret = Convert.ToInt32(value);
            if (ret < min)
            {
                throw new ArgumentOutOfRangeException(SqlStrings.Exception_IntegerKeyValMin(key, min), key);
            }
            if (ret > max)
            {
                throw new ArgumentOutOfRangeException(SqlStrings.Exception_IntegerKeyValMax(key, max), key);
            }
            return ret;
        }

        /// <summary>
        /// Only strings go through the table below, after lower-casing, so "YES", "T" and "0" are
        /// all accepted, and any other string throws InvalidCastException carrying the text.
        /// Non-strings fall to Convert.ToBoolean: a bool already stored by ConvertValue passes
        /// through, a non-zero number gives true and null gives false.
        /// </summary>
        private static bool ToBoolean(object value)
        {
            if (value is string sValue)
            {
                switch (sValue.ToLowerInvariant())
                {
                    case "t":
                    case "true":
                    case "y":
                    case "yes":
                    case "1":
                        return true;
                    case "f":
                    case "false":
                    case "n":
                    case "no":
                    case "0":
                        return false;
                    default:
                        // ConvertValue turns this into an ArgumentException with a
                        // keyword-specific message for SSL, Pooling and SyncNotification. For the
                        // other boolean keywords it rethrows the exception unchanged.
                        throw new InvalidCastException(value.ToString());
                }
            }
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// Follows the same rules as ToBoolean, but also reads "sspi" as true. ConvertValue uses it
        /// only when storing IntegratedSecurity; the stored result is a bool, so the property
        /// getter can read it back with ToBoolean.
        /// </summary>
        private static bool ToIntegratedSecurity(object value)
        {
            if (value is string sValue)
            {
                switch (sValue.ToLowerInvariant())
                {
                    case "t":
                    case "true":
                    case "y":
                    case "yes":
                    case "sspi":
                    case "1":
                        return true;
                    case "f":
                    case "false":
                    case "n":
                    case "no":
                    case "0":
                        return false;
                    default:
                        throw new InvalidCastException(value.ToString());
                }
            }
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// String settings read as "" rather than null when the key is absent, because the indexer
        /// getter passes the missing value through Convert.ToString.
        /// </summary>
        public string Host
        {
            get => (string)this[Keywords.Host];
            set => this[Keywords.Host] = value;
        }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public int Port
        {
            // The unboxing cast relies on ConvertValue storing Port as an int. When the key has
            // been removed, the getter converts null and returns 0.
            get => (int)this[Keywords.Port];
            set => this[Keywords.Port] = value;
        }

        /// <summary>
        /// Gets or sets the database.
        /// </summary>
        /// <value>
        /// The database.
        /// </value>
        public string Database
        {
            get => (string)this[Keywords.Database];
            set => this[Keywords.Database] = value;
        }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName
        {
            get => (string)this[Keywords.UserName];
            set => this[Keywords.UserName] = value;
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password
        {
            get => (string)this[Keywords.Password];
            set => this[Keywords.Password] = value;
        }

        /// <summary>
        /// Read back through ToBoolean even though the stored value is already a bool, which
        /// Convert.ToBoolean returns unchanged.
        /// </summary>
        public bool SSL
        {
            get => ToBoolean(this[Keywords.SSL]);
            set => this[Keywords.SSL] = value;
        }

        /// <summary>
        /// ToSslMode runs again on a stored value that ConvertValue already made an SslMode, so it
        /// returns on its first branch.
        /// </summary>
        public SslMode SslMode
        {
            get => ToSslMode(this[Keywords.SSLMode]);
            set => this[Keywords.SSLMode] = value;
        }

        /// <summary>
        /// The setting is kept as text, not as an Encoding object. The setter stores the encoding's
        /// upper-cased WebName, so "utf-8" becomes "UTF-8", and the getter maps that text back to
        /// an Encoding through ConvertToEncoding, which recognises it by substring.
        /// </summary>
        public Encoding? Encoding
        {
            get => ConvertToEncoding((string?)this[Keywords.Encoding]);
            set => this[Keywords.Encoding] = value.WebName?.ToUpper();
        }

        /// <summary>
        /// Values outside 0..1024 are rejected on assignment by ConvertValue with
        /// ArgumentOutOfRangeException, and the previous value stays in place.
        /// </summary>
        public int Timeout
        {
            get => (int)this[Keywords.Timeout];
            set => this[Keywords.Timeout] = value;
        }

        /// <summary>
        /// Stored with leading and trailing commas and whitespace removed, so " public,sys,\n"
        /// reads back as "public,sys".
        /// </summary>
        public string DefaultSchemas
        {
            get => (string)this[Keywords.DefaultSchemas];
            set => this[Keywords.DefaultSchemas] = value;
        }

        /// <summary>
        /// SSL, Pooling and SyncNotification are the only boolean settings that get a
        /// boolean-specific ArgumentException from ConvertValue when the text is invalid.
        /// </summary>
        public bool Pooling
        {
            get => ToBoolean(this[Keywords.Pooling]);
            set => this[Keywords.Pooling] = value;
        }

        /// <summary>
        /// Integer settings other than Timeout and MaxPoolSize accept any int, including negatives,
        /// because ConvertValue applies no range to them.
        /// </summary>
        public int ConnectionLifeTime
        {
            get => (int)this[Keywords.ConnectionLifeTime];
            set => this[Keywords.ConnectionLifeTime] = value;
        }

        public int MinPoolSize
        {
            get => (int)this[Keywords.MinPoolSize];
            set => this[Keywords.MinPoolSize] = value;
        }

        /// <summary>
        /// Assignment goes through ToInt32 with the 0..POOL_SIZE_LIMIT range. MinPoolSize has no
        /// range check, and the two values are not compared with each other here.
        /// </summary>
        public int MaxPoolSize
        {
            get => (int)this[Keywords.MaxPoolSize];
            set => this[Keywords.MaxPoolSize] = value;
        }

        public int StmtRollBack
        {
            get => (int)this[Keywords.StmtRollback];
            set => this[Keywords.StmtRollback] = value;
        }

        public int ProtocolType
        {
            get => (int)this[Keywords.ProtocolType];
            set => this[Keywords.ProtocolType] = value;
        }

        public bool NewSendString
        {
            get => ToBoolean(this[Keywords.NewSendString]);
            set => this[Keywords.NewSendString] = value;
        }

        public bool SyncNotification
        {
            get => ToBoolean(this[Keywords.SyncNotification]);
            set => this[Keywords.SyncNotification] = value;
        }

        public int CommandTimeout
        {
            get => (int)this[Keywords.CommandTimeout];
            set => this[Keywords.CommandTimeout] = value;
        }

        public bool Enlist
        {
            get => ToBoolean(this[Keywords.Enlist]);
            set => this[Keywords.Enlist] = value;
        }

        public bool PreloadReader
        {
            get => ToBoolean(this[Keywords.PreloadReader]);
            set => this[Keywords.PreloadReader] = value;
        }

        public bool UseExtendedTypes
        {
            get => ToBoolean(this[Keywords.UseExtendedTypes]);
            set => this[Keywords.UseExtendedTypes] = value;
        }

        /// <summary>
        /// Reading uses ToBoolean while storing goes through ToIntegratedSecurity, so "sspi" in a
        /// connection string is accepted and reads back as true.
        /// </summary>
        public bool IntegratedSecurity
        {
            get => ToBoolean(this[Keywords.IntegratedSecurity]);
            set => this[Keywords.IntegratedSecurity] = value;
        }

        public int LobPrefetchSize
        {
            get => (int)this[Keywords.LobPrefetchSize];
            set => this[Keywords.LobPrefetchSize] = value;
        }

        public bool SpecialFunctionCast
        {
            get => ToBoolean(this[Keywords.SpecialFunctionCast]);
            set => this[Keywords.SpecialFunctionCast] = value;
        }

        public bool DiagnosisEnabled
        {
            get => ToBoolean(this[Keywords.DiagnosisEnabled]);
            set => this[Keywords.DiagnosisEnabled] = value;
        }

        /// <summary>
        /// Also reached through the aliases RW, READWRITE and DISPATCH in connection strings.
        /// </summary>
        public bool Distributed
        {
            get => ToBoolean(this[Keywords.Distributed]);
            set => this[Keywords.Distributed] = value;
        }

        public int FetchSize
        {
            get => (int)this[Keywords.FetchSize];
            set => this[Keywords.FetchSize] = value;
        }

        public bool UseObsoleteProtocol
        {
            get => ToBoolean(this[Keywords.UseObsoleteProtocol]);
            set => this[Keywords.UseObsoleteProtocol] = value;
        }

        public bool UseObsoleteAnonymousBlock
        {
            get => ToBoolean(this[Keywords.UseObsoleteAnonymousBlock]);
            set => this[Keywords.UseObsoleteAnonymousBlock] = value;
        }

        public int LogLevel
        {
            get => (int)this[Keywords.LogLevel];
            set => this[Keywords.LogLevel] = value;
        }

        public string LogDirectoryPath
        {
            get => (string)this[Keywords.LogDirectoryPath];
            set => this[Keywords.LogDirectoryPath] = value;
        }

        public string LogFileName
        {
            get => (string)this[Keywords.LogFileName];
            set => this[Keywords.LogFileName] = value;
        }

        public string LogFileExtensionName
        {
            get => (string)this[Keywords.LogFileExtensionName];
            set => this[Keywords.LogFileExtensionName] = value;
        }

        /// <summary>
        /// Stored as ulong by Convert.ToUInt64, which is why the unboxing cast here is to ulong. A
        /// negative value fails at assignment with OverflowException.
        /// </summary>
        public ulong LogFileMaxSize
        {
            get => (ulong)this[Keywords.LogFileMaxSize];
            set => this[Keywords.LogFileMaxSize] = value;
        }

        public bool Keepalived
        {
            get => ToBoolean(this[Keywords.Keepalived]);
            set => this[Keywords.Keepalived] = value;
        }

        public int KeepaliveInterval
        {
            get => (int)this[Keywords.KeepaliveInterval];
            set => this[Keywords.KeepaliveInterval] = value;
        }

        public int KeepaliveWait
        {
            get => (int)this[Keywords.KeepaliveWait];
            set => this[Keywords.KeepaliveWait] = value;
        }

        public int BatchBufferSize
        {
            get => (int)this[Keywords.BatchBufferSize];
            set => this[Keywords.BatchBufferSize] = value;
        }

        public int ExecuteBatchSize
        {
            get => (int)this[Keywords.ExecuteBatchSize];
            set => this[Keywords.ExecuteBatchSize] = value;
        }

        public bool NetworkDataByString
        {
            get => ToBoolean(this[Keywords.NetworkDataByString]);
            set => this[Keywords.NetworkDataByString] = value;
        }

        public bool DecimalDataByString
        {
            get => ToBoolean(this[Keywords.DecimalDataByString]);
            set => this[Keywords.DecimalDataByString] = value;
        }

        public int PrepareCacheSize
        {
            get => (int)this[Keywords.PrepareCacheSize];
            set => this[Keywords.PrepareCacheSize] = value;
        }

        public bool PrepareExecuteQuery
        {
            get => ToBoolean(this[Keywords.PrepareExecuteQuery]);
            set => this[Keywords.PrepareExecuteQuery] = value;
        }

        public bool WaitSyncRead
        {
            get => ToBoolean(this[Keywords.WaitSyncRead]);
            set => this[Keywords.WaitSyncRead] = value;
        }

        public bool ThreadSyncRead
        {
            get => ToBoolean(this[Keywords.ThreadSyncRead]);
            set => this[Keywords.ThreadSyncRead] = value;
        }

        public int SlaveDelayInterval
        {
            get => (int)this[Keywords.SlaveDelayInterval];
            set => this[Keywords.SlaveDelayInterval] = value;
        }

        public int MasterLoadRate
        {
            get => (int)this[Keywords.MasterLoadRate];
            set => this[Keywords.MasterLoadRate] = value;
        }

        public bool RequiredSyncRedo
        {
            get => ToBoolean(this[Keywords.RequiredSyncRedo]);
            set => this[Keywords.RequiredSyncRedo] = value;
        }

        public int TransactionStrategy
        {
            get => (int)this[Keywords.TransactionStrategy];
            set => this[Keywords.TransactionStrategy] = value;
        }

        /// <summary>
        /// Stored as an int by ConvertValue. The default, AuthenticationMethods.ALLS, goes through
        /// the same Convert.ToInt32 when Clear assigns it.
        /// </summary>
        public int AuthenticationMethod
        {
            get => (int)this[Keywords.AuthenticationMethod];
            set => this[Keywords.AuthenticationMethod] = value;
        }

        /// <summary>
        /// Gets or sets the value associated with the specified key.
        /// </summary>
        /// <returns>
        /// The value associated with the specified key.
        /// </returns>
        public override object this[string keyword]
        {
            get
            {
                // Resolves the alias first, so reading this["Server"] returns the HOST entry, and
                // an unknown name throws ArgumentException.
                var key = GetKey(keyword);
                string normalName = GetKeyName(key);
                // A missing entry is passed to ConvertValue as null, so a removed Port reads as 0
                // and a removed Host as "". For keywords that ConvertValue has no case for, such
                // as IgnoreArg, the result is null.
                return ConvertValue(key, TryGetValue(normalName, out object value) ? value : null);
            }
            set
            {
                var key = GetKey(keyword);
                string normalName = GetKeyName(key);
                // Conversion happens before anything is stored, so a value that fails to convert
                // throws and leaves the previous entry untouched.
                object convertedValue = ConvertValue(key, value);
                // Keywords with no ConvertValue case, such as IgnoreArg reached through
                // SUPPORTNAMEDPARAMETER, convert to null. The pair is then accepted without error
                // and dropped rather than stored.
                if (convertedValue != null)
                {
                    base[normalName] = convertedValue;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value associated with the specified key.
        /// </summary>
        /// <returns>
        /// The value associated with the specified key.
        /// </returns>
        public object this[Keywords keyword]
        {
            // Routes through the string indexer using the canonical name, which GetKey maps back
            // to the same keyword, so typed access gets the same conversion and checks.
            // IgnoreArg's own upper-cased name is not among GetKey's cases, so this indexer throws
            // ArgumentException for it.
            get => this[GetKeyName(keyword)];
            set => this[GetKeyName(keyword)] = value;
        }

        /// <summary>
        /// Removes the entry with the specified key from the
        /// <see cref="T:System.Data.Common.DbConnectionStringBuilder" /> instance.
        /// </summary>
        /// <returns>
        /// true if the key existed within the connection string and was removed; false if the key did not exist.
        /// </returns>
        /// <param name="keyword">The key of the key/value pair to be removed from the connection string in this
        /// <see
        /// cref="T:System.Data.Common.DbConnectionStringBuilder" />.</param>
        public override bool Remove(string keyword)
        {
            // Normalises the key first, so Remove("uid") deletes the USERNAME entry. An
            // unrecognised key throws ArgumentException from GetKey instead of returning false,
            // and a removed keyword gets its default back only when Clear runs.
            var key = GetKey(keyword);
            string normalName = GetKeyName(key);
            return base.Remove(normalName);
        }

        /// <summary>
        /// Determines whether this instance of <see cref="T:System.Data.Common.DbConnectionStringBuilder" /> contains a
        /// specific
        /// key.
        /// </summary>
        /// <returns>true if this <see cref="T:System.Data.Common.DbConnectionStringBuilder" /> contains an element that
        /// has the
        /// specified key; otherwise, false.</returns>
        /// <param name="keyword">The key to locate in this
        /// <see cref="T:System.Data.Common.DbConnectionStringBuilder" />.</param>
        public bool ContainsKey(Keywords keyword) => ContainsKey(GetKeyName(keyword));

        /// <summary>
        /// Matches case-insensitively after ToUpperInvariant and accepts several spellings per
        /// keyword: "Data Source", "server" and "host" all give Keywords.Host, and "User Id" gives
        /// Keywords.UserName. Inner spaces matter, so "USER ID" and "USERID" are separate cases,
        /// while "INITIALCATALOG" is not listed. Any unlisted key raises ArgumentException, which
        /// is how the indexer, Remove and connection-string parsing reject unknown settings.
        /// </summary>
        internal static Keywords GetKey(string key)
        {
            switch (key.ToUpperInvariant())
            {
                case "HOST":
                case "SERVER":
                case "DATA SOURCE":
                    return Keywords.Host;
                case "PORT":
                    return Keywords.Port;
                case "DATABASE":
                case "DB":
                case "INITIAL CATALOG":
                    return Keywords.Database;
                case "USERNAME":
                case "USER NAME":
                case "USER":
                case "USERID":
                case "USER ID":
                case "UID":
                    return Keywords.UserName;
                case "PASSWORD":
                case "PSW":
                case "PWD":
                    return Keywords.Password;
                case "SSL":
                    return Keywords.SSL;
                case "SSLMODE":
                    return Keywords.SSLMode;
                case "ENCODING":
                    return Keywords.Encoding;
                case "TIMEOUT":
                    return Keywords.Timeout;
                case "SCHEMA":
                case "SCHEMAS":
                case "DEFAULTSCHEMAS":
                case "SEARCHPATH":
                case "SEARCH_PATH":
                case "SEARCH PATH":
                    return Keywords.DefaultSchemas;
                case "POOLING":
                    return Keywords.Pooling;
                case "CONNECTIONLIFETIME":
                    return Keywords.ConnectionLifeTime;
                case "MINPOOLSIZE":
                    return Keywords.MinPoolSize;
                case "MAXPOOLSIZE":
                    return Keywords.MaxPoolSize;
                case "SYNCNOTIFICATION":
                    return Keywords.SyncNotification;
                case "COMMANDTIMEOUT":
                    return Keywords.CommandTimeout;
                case "ENLIST":
                    return Keywords.Enlist;
                case "PRELOADREADER":
                case "PRELOAD READER":
                    return Keywords.PreloadReader;
                case "USEEXTENDEDTYPES":
                case "USE EXTENDED TYPES":
                    return Keywords.UseExtendedTypes;
                case "INTEGRATED SECURITY":
                case "INTEGRATEDSECURITY":
                    return Keywords.IntegratedSecurity;
                case "SUPPORTNAMEDPARAMETER":
                    // Accepted without error, but ConvertValue has no case for IgnoreArg, so the
                    // indexer setter discards the value.
                    return Keywords.IgnoreArg;
                case "STMTROLLBACK":
                    return Keywords.StmtRollback;
                case "PROTOCOLTYPE":
                    return Keywords.ProtocolType;
                case "LOBPREFETCHSIZE":
                    return Keywords.LobPrefetchSize;
                case "SPECIALFUNCTIONCAST":
                    return Keywords.SpecialFunctionCast;
                case "FETCHSIZE":
                    return Keywords.FetchSize;
                case "USEOBSOLETEPROTOCOL":
                    return Keywords.UseObsoleteProtocol;
                case "USEOBSOLETEANONYMOUSBLOCK":
                    return Keywords.UseObsoleteAnonymousBlock;
                case "LOGLEVEL":
                    return Keywords.LogLevel;
                case "LOGDIR":
                case "LOGDIRPATH":
                case "LOGDIRECTORY":
                case "LOGDIRECTORYPATH":
                    return Keywords.LogDirectoryPath;
                case "LOGFILE":
                case "LOGFILENAME":
                    return Keywords.LogFileName;
                case "LOGEXT":
                case "LOGFILEEXT":
                case "LOGFILEEXTNAME":
                case "LOGEXTNAME":
                case "LOGFILEEXTENSIONNAME":
                    return Keywords.LogFileExtensionName;
                case "LOGFILEMAXSIZE":
                    return Keywords.LogFileMaxSize;
                case "KEEPALIVED":
                    return Keywords.Keepalived;
                case "KEEPALIVEINTERVAL":
                    return Keywords.KeepaliveInterval;
                case "KEEPALIVEWAIT":
                    return Keywords.KeepaliveWait;
                case "BATCHBUFFERSIZE":
                    return Keywords.BatchBufferSize;
                case "EXECUTEBATCHSIZE":
                    return Keywords.ExecuteBatchSize;
                case "NETWORKDATABYSTRING":
                    return Keywords.NetworkDataByString;
                case "DECIMALDATABYSTRING":
                    return Keywords.DecimalDataByString;
                case "PREPARECACHESIZE":
                    return Keywords.PrepareCacheSize;
                case "PREPAREEXECUTEQUERY":
                    return Keywords.PrepareExecuteQuery;
                case "RW":
                case "READWRITE":
                case "DISPATCH":
                case "DISTRIBUTED":
                    return Keywords.Distributed;
                case "WAITSYNCREAD":
                    return Keywords.WaitSyncRead;
                case "THREADSYNCREAD":
                    return Keywords.ThreadSyncRead;
                case "SLAVEDELAYINTERVAL":
                    return Keywords.SlaveDelayInterval;
                case "MASTERLOADRATE":
                    return Keywords.MasterLoadRate;
                case "REQUIREDSYNCREDO":
                    return Keywords.RequiredSyncRedo;
                case "TRANSACTIONSTRATEGY":
                    return Keywords.TransactionStrategy;
                case "DIAGNOSIS":
                case "DIAGNOSTIC":
                case "DIAGNOSISENABLED":
                case "DIAGNOSTICENABLED":
                    return Keywords.DiagnosisEnabled;
                case "AUTHMETHOD":
                case "AUTHENTICATIONMETHOD":
                    return Keywords.AuthenticationMethod;
                case "NEWSENDSTRING":
                case "NEWSENDSTR":
                    return Keywords.NewSendString;
                default:
                    throw new ArgumentException(SqlStrings.InvalidKeyValuePair);
            }
        }

        /// <summary>
        /// The canonical stored name is the enum member name in upper case; Keywords.UserName
        /// becomes "USERNAME", and this is the key written back into ConnectionString.
        /// </summary>
        internal static string GetKeyName(Keywords keyword) => keyword.ToString().ToUpperInvariant();

        /// <summary>
        /// Maps any accepted alias to its canonical name, so "Initial Catalog" gives "DATABASE";
        /// unknown keys throw ArgumentException.
        /// </summary>
        public static string GetKeyName(string key) => GetKeyName(GetKey(key));

        /// <summary>
        /// Returns only the built-in default and ignores OscarConfiguration. Throws
        /// KeyNotFoundException for a keyword with no entry.
        /// </summary>
        internal static object GetDefaultValue(Keywords keyword) => DefaultMaps[keyword];

        /// <summary>
        /// Static initializer.
        /// </summary>
        static OscarConnectionStringBuilder()
        {
            // Registering the code-pages provider is what lets Encoding.GetEncoding resolve "GBK",
            // "gb18030", "gb2312" and "big5" in ConvertToEncoding on .NET Core, where only a few
            // encodings are built in.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // Each default must convert cleanly in ConvertValue, because Clear assigns them
            // through the indexer. MaxPoolSize 1000 has to stay within POOL_SIZE_LIMIT and Timeout
            // 15 within TIMEOUT_LIMIT, or every new builder would throw.
            DefaultMaps.Add(Keywords.Host, string.Empty);
            DefaultMaps.Add(Keywords.Port, 2003);
            DefaultMaps.Add(Keywords.Database, string.Empty);
            DefaultMaps.Add(Keywords.UserName, string.Empty);
            DefaultMaps.Add(Keywords.Password, string.Empty);
            DefaultMaps.Add(Keywords.SSL, false);
            DefaultMaps.Add(Keywords.SSLMode, SslMode.Disable);
            // An empty encoding makes the Encoding getter fall back to the machine-level
            // NLS_OSCAR_LANG variable and then to Encoding.Default.
            DefaultMaps.Add(Keywords.Encoding, string.Empty);
            DefaultMaps.Add(Keywords.Timeout, 15);
            DefaultMaps.Add(Keywords.DefaultSchemas, string.Empty);
            DefaultMaps.Add(Keywords.Pooling, true);
            DefaultMaps.Add(Keywords.ConnectionLifeTime, 15);
            DefaultMaps.Add(Keywords.MaxPoolSize, 1000);
            DefaultMaps.Add(Keywords.MinPoolSize, 1);
            DefaultMaps.Add(Keywords.SyncNotification, false);
            DefaultMaps.Add(Keywords.CommandTimeout, 0);
            DefaultMaps.Add(Keywords.Enlist, false);
            DefaultMaps.Add(Keywords.PreloadReader, true);
            DefaultMaps.Add(Keywords.UseExtendedTypes, false);
            DefaultMaps.Add(Keywords.IntegratedSecurity, false);
            DefaultMaps.Add(Keywords.StmtRollback, 0);
            DefaultMaps.Add(Keywords.ProtocolType, 4);
            DefaultMaps.Add(Keywords.LobPrefetchSize, 0);
            DefaultMaps.Add(Keywords.SpecialFunctionCast, false);
            DefaultMaps.Add(Keywords.FetchSize, 50);
            DefaultMaps.Add(Keywords.UseObsoleteProtocol, false);
            DefaultMaps.Add(Keywords.UseObsoleteAnonymousBlock, false);
            DefaultMaps.Add(Keywords.LogLevel, 3);
            DefaultMaps.Add(Keywords.LogDirectoryPath, SqlDefaultConstants.LOG_DIR);
            DefaultMaps.Add(Keywords.LogFileName, SqlDefaultConstants.LOG_FILENAME);
            DefaultMaps.Add(Keywords.LogFileExtensionName, SqlDefaultConstants.LOG_FILE_EXTNAME);
            DefaultMaps.Add(Keywords.LogFileMaxSize, SqlDefaultConstants.LOG_FILE_MAXSIZE);
            DefaultMaps.Add(Keywords.Keepalived, true);
            DefaultMaps.Add(Keywords.KeepaliveInterval, 60000);
            DefaultMaps.Add(Keywords.KeepaliveWait, 600000);
            DefaultMaps.Add(Keywords.BatchBufferSize, 10);
            DefaultMaps.Add(Keywords.ExecuteBatchSize, 100);
            DefaultMaps.Add(Keywords.NetworkDataByString, false);
            DefaultMaps.Add(Keywords.DecimalDataByString, true);
            DefaultMaps.Add(Keywords.PrepareCacheSize, 0);
            DefaultMaps.Add(Keywords.PrepareExecuteQuery, true);
            DefaultMaps.Add(Keywords.Distributed, false);
            DefaultMaps.Add(Keywords.WaitSyncRead, false);
            DefaultMaps.Add(Keywords.ThreadSyncRead, true);
            DefaultMaps.Add(Keywords.SlaveDelayInterval, 0);
            DefaultMaps.Add(Keywords.MasterLoadRate, 0);
            DefaultMaps.Add(Keywords.RequiredSyncRedo, false);
            DefaultMaps.Add(Keywords.TransactionStrategy, 2);
            DefaultMaps.Add(Keywords.DiagnosisEnabled, false);
            DefaultMaps.Add(Keywords.AuthenticationMethod, AuthenticationMethods.ALLS);
            DefaultMaps.Add(Keywords.NewSendString, true);
        }

        /// <summary>
        /// Maps a raw value, usually connection-string text or a typed property value, to the
        /// stored type for its keyword: string, int, ulong, bool or SslMode. Port "2003" becomes
        /// int 2003 and Pooling "no" becomes false. Only Timeout and MaxPoolSize are range-checked.
        /// Keywords without a case, such as IgnoreArg, fall through and return null, which the
        /// indexer setter treats as nothing to store.
        /// </summary>
        internal static object? ConvertValue(Keywords keyword, object? value)
        {
            // The canonical name is computed up front because both the range checks and the error
            // messages use it.
            string normalName = GetKeyName(keyword);
            object? convertedValue = null;
            try
            {
                switch (keyword)
                {
                    case Keywords.Host:
                        convertedValue = Convert.ToString(value);
                        break;
                    case Keywords.Port:
                        // Port is not range-checked. Convert.ToInt32 throws FormatException for
                        // non-numeric text and OverflowException beyond the int range, and neither
                        // is caught below.
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.Database:
                        convertedValue = Convert.ToString(value);
                        break;
                    case Keywords.UserName:
                        convertedValue = Convert.ToString(value);
                        break;
                    case Keywords.Password:
                        convertedValue = Convert.ToString(value);
                        break;
                    case Keywords.SSL:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.SSLMode:
                        convertedValue = ToSslMode(value);
                        break;
                    case Keywords.Encoding:
                        convertedValue = Convert.ToString(value);
                        break;
                    case Keywords.Timeout:
                        convertedValue = ToInt32(value, 0, TIMEOUT_LIMIT, normalName);
                        break;
                    case Keywords.DefaultSchemas:
                        // Trimming only affects the ends; separators between names are kept, so
                        // "a, b" stays "a, b".
                        convertedValue = Convert.ToString(value)?.Trim(',', '\n', '\r', '\t', ' ');
                        break;
                    case Keywords.Pooling:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.ConnectionLifeTime:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.MinPoolSize:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.MaxPoolSize:
                        convertedValue = ToInt32(value, 0, POOL_SIZE_LIMIT, normalName);
                        break;
                    case Keywords.SyncNotification:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.CommandTimeout:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.Enlist:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.PreloadReader:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.UseExtendedTypes:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.IntegratedSecurity:
                        // The only keyword that uses ToIntegratedSecurity, which also accepts
                        // "sspi".
                        convertedValue = ToIntegratedSecurity(value);
                        break;
                    case Keywords.StmtRollback:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.ProtocolType:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.LobPrefetchSize:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.SpecialFunctionCast:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.FetchSize:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.UseObsoleteProtocol:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.UseObsoleteAnonymousBlock:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.LogLevel:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.LogDirectoryPath:
                        convertedValue = Convert.ToString(value);
                        break;
                    case Keywords.LogFileName:
                        convertedValue = Convert.ToString(value);
                        break;
                    case Keywords.LogFileExtensionName:
                        convertedValue = Convert.ToString(value);
                        break;
                    case Keywords.LogFileMaxSize:
                        convertedValue = Convert.ToUInt64(value);
                        break;
                    case Keywords.Keepalived:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.KeepaliveInterval:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.KeepaliveWait:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.BatchBufferSize:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.ExecuteBatchSize:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.NetworkDataByString:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.DecimalDataByString:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.PrepareCacheSize:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.PrepareExecuteQuery:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.Distributed:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.WaitSyncRead:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.ThreadSyncRead:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.SlaveDelayInterval:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.MasterLoadRate:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.RequiredSyncRedo:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.TransactionStrategy:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.DiagnosisEnabled:
                        convertedValue = ToBoolean(value);
                        break;
                    case Keywords.AuthenticationMethod:
                        convertedValue = Convert.ToInt32(value);
                        break;
                    case Keywords.NewSendString:
                        convertedValue = ToBoolean(value);
                        break;
                }
            }
            catch (InvalidCastException e)
            {
                // Only InvalidCastException reaches this handler, as thrown by ToBoolean for
                // unrecognised text or by Convert for values it cannot convert. Exceptions such as
                // ArgumentOutOfRangeException from ToInt32 or FormatException leave this method
                // unchanged.
                string message = string.Empty;
                // Nine keywords get a tailored message: six integer settings and three boolean
                // settings. For any other keyword the message stays empty, and the bare throw
                // below rethrows the original exception with its stack trace.
                switch (keyword)
                {
                    case Keywords.Port:
                    case Keywords.Timeout:
                    case Keywords.ConnectionLifeTime:
                    case Keywords.MinPoolSize:
                    case Keywords.MaxPoolSize:
                    case Keywords.CommandTimeout:
                        message = SqlStrings.Exception_InvalidIntegerKeyVal(normalName);
                        break;
                    case Keywords.SSL:
                    case Keywords.Pooling:
                    case Keywords.SyncNotification:
                        message = SqlStrings.Exception_InvalidBooleanKeyVal(normalName);
                        break;
                }
                if (!string.IsNullOrWhiteSpace(message))
                {
                    // Wraps the original exception as InnerException and names the keyword as
                    // ParamName.
                    throw new ArgumentException(string.Format(message, normalName), normalName, e);
                }
                else
                {
                    throw;
                }
            }
            return convertedValue;
        }
        /// <summary>
        /// Clears the contents of the
        /// <see cref="T:System.Data.Common.DbConnectionStringBuilder" />
        /// instance.
        /// </summary>
        public override void Clear()
        {
            // Empties the base dictionary, then refills each DefaultMaps keyword through the
            // indexer, so configured values get the same conversion and range checks as user
            // input. A configured Timeout of 5000, for example, would make Clear throw
            // ArgumentOutOfRangeException.
            base.Clear();
            foreach (var keyword in DefaultMaps.Keys)
            {
                // A value from OscarConfiguration takes precedence over the built-in default for
                // the same keyword.
                if (OscarConfiguration.TryGetValue(keyword, out object value))
                {
                    this[keyword] = value;
                }
                else
                {
                    this[keyword] = DefaultMaps[keyword]!;
                }
            }
        }

        /// <summary>
        /// .NET Encodings: https://learn.microsoft.com/en-us/dotnet/api/system.text.encoding
        /// </summary>
        /// <param name="charset"></param>
        private static Encoding? ConvertToEncoding(string charset)
        {
            // Classifies a charset name by case-insensitive substring, testing the names in a
            // fixed order where the first match wins. "zh_CN.UTF-8" yields "UTF8" and "zh_CN.GBK"
            // yields "GBK". Anything unrecognised, such as "LATIN1", also yields "UTF8".
            static string ParseEncodingName(string encodingName)
            {
                if (encodingName.IndexOf("SQL_ASCII", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    encodingName.IndexOf("SQLASCII", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "SQL_ASCII";
                }
                if (encodingName.IndexOf("GBK", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "GBK";
                }
                if (encodingName.IndexOf("UTF8", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    encodingName.IndexOf("UTF-8", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "UTF8";
                }
                if (encodingName.IndexOf("BIG5", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "BIG5";
                }
                if (encodingName.IndexOf("GB18030", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "GB18030";
                }
                if (encodingName.IndexOf("GB2312", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "GB2312";
                }
                if (encodingName.IndexOf("UNICODE", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "UNICODE";
                }
                return "UTF8";
            }

            // A blank stored setting, which is the default, defers to the machine-level
            // NLS_OSCAR_LANG environment variable.
            if (string.IsNullOrWhiteSpace(charset))
            {
                charset = Environment.GetEnvironmentVariable("NLS_OSCAR_LANG", EnvironmentVariableTarget.Machine);
            }
            // With neither the setting nor the variable present, Encoding.Default is returned
            // rather than the UTF8 fallback used for unrecognised names.
            if (string.IsNullOrWhiteSpace(charset))
            {
                return Encoding.Default;
            }
            string encoding = ParseEncodingName(charset);

            // Maps the normalised name to an Encoding. ASCII, UTF8 and Unicode are built in, while
            // the GBK, GB18030, GB2312 and BIG5 lookups depend on the provider registered in the
            // static constructor.
            return encoding switch
            {
                "SQL_ASCII" => Encoding.ASCII,
                "GBK" => Encoding.GetEncoding("GBK"),
                "UTF8" => Encoding.UTF8,
                "GB18030" => Encoding.GetEncoding("gb18030"),
                "GB2312" => Encoding.GetEncoding("gb2312"),
                "UNICODE" => Encoding.Unicode,
                "BIG5" => Encoding.GetEncoding("big5"),
                //默认使用utf8编码格式
                _ => Encoding.UTF8,
            };
        }
    }
}
