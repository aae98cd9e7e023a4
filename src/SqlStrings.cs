/*
 * Supplies user-facing and log message text. Most members look up a named entry in the assembly's
 * embedded SqlStrings resources through one shared ResourceManager. They pass any arguments to
 * string.Format, and a call with no arguments returns the raw entry. A group of connector-log
 * messages near the end instead formats string constants defined in the class, so their wording
 * does not come from resources. LogFormatFailedException joins its arguments with a per-thread
 * cached StringBuilder from StringBuilderCached.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Resources;
using System.Text;

namespace System.Data.OscarClient
{
    /// <summary>
    /// 全局字符串资源文件，类似于resources.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720:UseManagedEquivalentsOfWin32Api", MessageId = "String")]
    internal static class SqlStrings
    {
        /// <summary>
        /// The base name must match the embedded resource's full name in this assembly. Lookups use
        /// the current UI culture and fall back to neutral resources.
        /// </summary>
        private static readonly ResourceManager _resourceManager
            = new ResourceManager("System.Data.OscarClient.Properties.SqlStrings", typeof(SqlStrings).Assembly);

        /// <summary>
        /// With no arguments, the text is returned unformatted, so braces in it stay literal. With
        /// arguments, string.Format throws if the entry is missing, because the text is null, or if
        /// it uses more placeholders than arguments were passed.
        /// </summary>
        private static string GetString(string name, params object[] args)
        {
            string str = _resourceManager.GetString(name);

            if (args.Length == 0)
            {
                return str;
            }
            else
            {
                return string.Format(str, args);
            }
        }
        /// <summary>
        /// Maintenance string for 'TypeNotSupported'.
        /// </summary>
        public static string TypeNotSupported(string type)
        {
            // The type name string becomes format argument 0 of the TypeNotSupported entry.
            return GetString("TypeNotSupported", type);
        }

        /// <summary>
        /// Maintenance string for 'NotSupportedType'.
        /// </summary>
        public static string NotSupportedType(Type type)
        {
            // Only Type.Name is inserted, without namespace, so System.Int32 appears as "Int32". A
            // null type throws before any lookup.
            return GetString("NotSupportedType", type.Name);
        }

        public static string NotSupportedMultiSql
        {
            // Argument-free entries are looked up again on every get rather than stored in a
            // field.
            get { return GetString("NotSupportedMultiSql"); }
        }

        public static string LogWriteString(string strings)
        {
            // The resource key Log_WriteStrings differs from the method name, so renaming either
            // one does not keep them matched.
            return GetString("Log_WriteStrings", strings);
        }

        /// <summary>
        /// Maintenance string for 'WriteLimStringTooLarge'.
        /// </summary>
        public static string WriteLimStringTooLarge(string strings, int length)
        {
            // The text and the length are format arguments 0 and 1, in that order.
            return GetString("WriteLimStringTooLarge", strings, length);
        }

        /// <summary>
        /// Maintenance string for 'NotSupportedWriteMethod'.
        /// </summary>
        public static string NotSupportedWriteMethod(string method)
        {
            return GetString("NotSupportedWriteMethod", method);
        }

        /// <summary>
        /// Maintenance string for 'DataLengthOverFlow'.
        /// </summary>
        public static string DataLengthOverFlow(string method)
        {
            return GetString("DataLengthOverFlow", method);
        }

        public static string InvalidDataPacketHeader(int headsize)
        {
            // The int header size is boxed as format argument 0 and rendered with the current
            // culture's number formatting.
            return GetString("InvalidDataPacketHeader", headsize);
        }

        public static string TransactionIsNullConnection
        {
            get { return GetString("TransactionIsNullConnection"); }
        }

        public static string CommandTimeout(int seconds)
        {
            // The seconds value is format argument 0 of the CommandTimeout entry.
            return GetString("CommandTimeout", seconds);
        }

        public static string ResponseErrorMessages(string message)
        {
            return GetString("ResponseErrorMessages", message);
        }

        public static string ResponseInvalidConnectionPort
        {
            get { return GetString("ResponseInvalidConnectionPort"); }
        }

        /// <summary>
        /// Maintenance string for 'ConnectionTimeout'.
        /// </summary>
        public static string ConnectionTimeout(int seconds)
        {
            // The seconds value is format argument 0 of the ConnectionTimeout entry.
            return GetString("ConnectionTimeout", seconds);
        }

        /// <summary>
        /// Maintenance string for 'ConnectionFailed'.
        /// </summary>
        public static string ConnectionFailed(string to)
        {
            return GetString("ConnectionFailed", to);
        }

        public static string LogConnectedTo(string host, int port)
        {
            // Host and port become format arguments 0 and 1.
            return GetString("LogConnectedTo", host, port);
        }

        /// <summary>
        /// Maintenance string for 'protocol message'.
        /// </summary>
        public static string LogProtocolMessages(string message)
        {
            return GetString("LogProtocolMessages", message);
        }

        public static string UnknownResponse(string hex)
        {
            // The hex text is inserted as given; no hex conversion happens here.
            return GetString("UnknownResponse", hex);
        }

        public static string NewConnectionFailed
        {
            get { return GetString("NewConnectionFailed"); }
        }

        public static string Exception_SSL_RequestError
        {
            get { return GetString("Exception_SSL_RequestError"); }
        }

        /// <summary>
        /// Maintenance string for 'RowSequentialField'.
        /// </summary>
        public static string RowSequentialField(int v1, int v2)
        {
            // The two ints are inserted as format arguments 0 and 1 in the order received.
            return GetString("RowSequentialField", v1, v2);
        }

        public static string TypeCastError(string type)
        {
            return GetString("TypeCastError", type);
        }

        public static string InvalidParameterName(string name)
        {
            return GetString("InvalidParameterName", name);
        }

        public static string ImpossibleToCast(string v1, string v2)
        {
            // The two type texts become format arguments 0 and 1.
            return GetString("ImpossibleToCast", v1, v2);
        }

        public static string ParameterTypeIsOnlyArray
        {
            get { return GetString("ParameterTypeIsOnlyArray"); }
        }

        public static string ExceptionOccured(string message)
        {
            return GetString("ExceptionOccured", message);
        }

        public static string BackendExceptionOccured(string message)
        {
            return GetString("BackendExceptionOccured", message);
        }

        /// <summary>
        /// Maintenance string for 'Property_Get'.
        /// </summary>
        public static string Property_Get(string v1, object v2)
        {
            // The property name and value become arguments 0 and 1; the value's ToString is
            // applied during formatting, and null renders as empty.
            return GetString("Property_Get", v1, v2);
        }

        /// <summary>
        /// Maintenance string for 'Property_Set'.
        /// </summary>
        public static string Property_Set(string v1, object v2, object v3)
        {
            // The name, then the two values, fill arguments 0, 1 and 2 in order.
            return GetString("Property_Set", v1, v2, v3);
        }

        /// <summary>
        /// Maintenance string for 'Indexer_Get'.
        /// </summary>
        public static string Indexer_Get(string v1, object v2)
        {
            // The indexer name and index value become arguments 0 and 1.
            return GetString("Indexer_Get", v1, v2);
        }

        /// <summary>
        /// Maintenance string for 'Indexer_Set'.
        /// </summary>
        public static string Indexer_Set(string v1, object v2, object v3)
        {
            // The name and both values fill arguments 0, 1 and 2 in order.
            return GetString("Indexer_Set", v1, v2, v3);
        }

        internal static string ErrorInvalidProtocolWord
        {
            // These internal error texts follow the same resource lookup as the public ones, keyed
            // by the exact property name.
            get { return GetString("ErrorInvalidProtocolWord"); }
        }

        internal static string ErrorInvalidFuncType
        {
            get { return GetString("ErrorInvalidFuncType"); }
        }

        internal static string ErrorInvalidLobOidType
        {
            get { return GetString("ErrorInvalidLobOidType"); }
        }

        internal static string ErrorInvalidLocatorByteLength
        {
            get { return GetString("ErrorInvalidLocatorByteLength"); }
        }

        internal static string ErrorLessFunctionResultBufferLength
        {
            get { return GetString("ErrorLessFunctionResultBufferLength"); }
        }

        internal static string ErrorInvalidIsolationLevel
        {
            get { return GetString("ErrorInvalidIsolationLevel"); }
        }

        internal static string ErrorInvalidLobReadWriteLength
        {
            get { return GetString("ErrorInvalidLobReadWriteLength"); }
        }

        internal static string ErrorInvalidServerMainVersion
        {
            get { return GetString("ErrorInvalidServerMainVersion"); }
        }

        internal static string ErrorLOBWriteAppendError
        {
            get { return GetString("ErrorLOBWriteAppendError"); }
        }

        internal static string ErrorTypeConvertContainError
        {
            get { return GetString("ErrorTypeConvertContainError"); }
        }

        internal static string ErrorInvalidArgument
        {
            get { return GetString("ErrorInvalidArgument"); }
        }

        internal static string ErrorInvalidOscarDbType
        {
            get { return GetString("ErrorInvalidOscarDbType"); }
        }

        internal static string ErrorTest
        {
            get { return GetString("ErrorTest"); }
        }

        internal static string ErrorInvalidOscarLobRead
        {
            get { return GetString("ErrorInvalidOscarLobRead"); }
        }

        internal static string ErrorInvalidStartupPacket
        {
            get { return GetString("ErrorInvalidStartupPacket"); }
        }

        public static string InvalidKeyValuePair
        {
            get { return GetString("InvalidKeyValuePair"); }
        }

        public static string Exception_InvalidBooleanKeyVal(string name)
        {
            // The key name becomes format argument 0 of the invalid-boolean message.
            return GetString("Exception_InvalidBooleanKeyVal", name);
        }

        public static string Exception_InvalidIntegerKeyVal(string name)
        {
            return GetString("Exception_InvalidIntegerKeyVal", name);
        }

        /// <summary>
        /// Maintenance string for 'Exception_IntegerKeyValMax'.
        /// </summary>
        public static string Exception_IntegerKeyValMax(string key, int max)
        {
            // The key and the maximum become arguments 0 and 1.
            return GetString("Exception_IntegerKeyValMax", key, max);
        }

        /// <summary>
        /// Maintenance string for 'Exception_IntegerKeyValMin'.
        /// </summary>
        public static string Exception_IntegerKeyValMin(string key, int min)
        {
            // The key and the minimum become arguments 0 and 1.
            return GetString("Exception_IntegerKeyValMin", key, min);
        }

        public static string Exception_InvalidProtocolVersionKeyVal(string name)
        {
            // The key name becomes format argument 0 of the invalid-protocol-version message.
            return GetString("Exception_InvalidProtocolVersionKeyVal", name);
        }

        /// <summary>
        /// Maintenance string for 'InvalidFunctionName'.
        /// </summary>
        public static string InvalidFunctionName(string func)
        {
            return GetString("InvalidFunctionName", func);
        }

        public static string CommandTimeoutLessZero
        {
            get { return GetString("CommandTimeoutLessZero"); }
        }

        public static string SetConnectionInTransaction
        {
            get { return GetString("SetConnectionInTransaction"); }
        }

        public static string SetTransactionInTransaction
        {
            get { return GetString("SetTransactionInTransaction"); }
        }

        public static string CommandTypeTableDirect
        {
            get { return GetString("CommandTypeTableDirect"); }
        }


        public static string BackendReportedErrors
        {
            get { return GetString("BackendReportedErrors"); }
        }

        public static string ConnectionNotOpened
        {
            get { return GetString("ConnectionNotOpened"); }
        }

        public static string ParamNotInQuery(string name)
        {
            // The parameter name becomes format argument 0 of the ParamNotInQuery entry.
            return GetString("ParamNotInQuery", name);
        }

        public static string FetchSizeLessZero
        {
            get { return GetString("FetchSizeLessZero"); }
        }

        public static string ConnectionBroken
        {
            get { return GetString("ConnectionBroken"); }
        }

        public static string ConnectionClosed
        {
            get { return GetString("ConnectionClosed"); }
        }

        public static string NullConnection
        {
            get { return GetString("NullConnection"); }
        }

        public static string NoNestedTransactions
        {
            get { return GetString("NoNestedTransactions"); }
        }

        public static string LogConnectionStringValues(string key, object value)
        {
            // The value is formatted as an object, so a null value renders as an empty string.
            return GetString("LogConnectionStringValues", key, value);
        }

        public static string LogConnectionLeaking
        {
            get { return GetString("LogConnectionLeaking"); }
        }

        public static string InvalidDatabaseName(string dbname)
        {
            // The database name becomes format argument 0 of the InvalidDatabaseName entry.
            return GetString("InvalidDatabaseName", dbname);
        }

        public static string MissingConnectionStringArgument
        {
            get { return GetString("MissingConnectionStringArgument"); }
        }

        public static string ConnectionOpened
        {
            get { return GetString("ConnectionOpened"); }
        }

        public static string ConnectionStringIsEmpty
        {
            get { return GetString("ConnectionStringIsEmpty"); }
        }

        public static string SocketOccured
        {
            get { return GetString("SocketOccured"); }
        }

        public static string ConnectionStringDescription
        {
            get { return GetString("ConnectionStringDescription"); }
        }

        public static string ConnectionTimeoutDescription
        {
            get { return GetString("ConnectionTimeoutDescription"); }
        }

        public static string DatabaseDescription
        {
            get { return GetString("DatabaseDescription"); }
        }

        public static string SupportedBindParametersCount(string name, int protocol, int maxcount, int count)
        {
            // The four values fill arguments 0 to 3 in the order name, protocol, maxcount, count.
            return GetString("SupportedBindParametersCount", name, protocol, maxcount, count);
        }

        public static string LogAuthenticationOK
        {
            get { return GetString("LogAuthenticationOK"); }
        }

        public static string LogAuthenticationClearTextRequest
        {
            get { return GetString("LogAuthenticationClearTextRequest"); }
        }

        public static string LogAuthenticationMD5Request
        {
            get { return GetString("LogAuthenticationMD5Request"); }
        }

        public static string AuthenticationMethodNotSupported(string type)
        {
            // The authentication type text becomes format argument 0.
            return GetString("AuthenticationMethodNotSupported", type);
        }

        public static string LogCompletedResponse(string message)
        {
            return GetString("LogCompletedResponse", message);
        }

        public static string LogNoticeResponse(string message)
        {
            return GetString("LogNoticeResponse", message);
        }

        public static string LogParameterStatus(string name, string value)
        {
            // The name and value become arguments 0 and 1.
            return GetString("LogParameterStatus", name, value);
        }

        public static string LogQuerySent(string sent)
        {
            return GetString("LogQuerySent", sent);
        }

        /// <summary>
        /// From here on, the log formats are constants compiled into the class, not resource
        /// entries.
        /// </summary>
        private const string ResponseCompletedFormat = "The network response is complete at method '{0}', the connector NO.{1}";
        public static string LogResponseCompleted(string method, long? sid)
        {
            // A null sid formats as an empty string, so LogResponseCompleted("Open", null) ends
            // with "connector NO." and LogResponseCompleted("Open", 7) ends with "NO.7".
            return string.Format(ResponseCompletedFormat, method, sid);
        }

        private const string ResponsePacketCompletedFormat = "The network response packet processing is completed, the connector NO.{0}";
        public static string LogResponsePacketCompleted(long? sid)
        {
            return string.Format(ResponsePacketCompletedFormat, sid);
        }

        private const string ResponseExceptionOccurredFormat = "An exception occurred while processing the received network response packet, the connector NO.{0}";
        public static string LogResponseExceptionOccurred(long? sid)
        {
            return string.Format(ResponseExceptionOccurredFormat, sid);
        }

        private const string RequestSendStartFormat = "The network packet starts to be sent, SQL content: {0} , the connector NO.{1}";
        public static string LogRequestSendStart(string cmdText, long? sid)
        {
            // The command text is inserted verbatim, so the whole SQL appears in the log line.
            return string.Format(RequestSendStartFormat, cmdText, sid);
        }

        private const string RequestSendToResponseFormat = "The network packet has been sent and start receiving network response packets, SQL content: {0} , the connector NO.{1}";
        public static string LogRequestSendToResponse(string cmdText, long? sid)
        {
            return string.Format(RequestSendToResponseFormat, cmdText, sid);
        }

        private const string RequestExceptionFailedFormat = "The network packet failed, SQL content: {0} , the connector NO.{1}";
        public static string LogRequestExceptionFailed(string cmdText, long? sid)
        {
            return string.Format(RequestExceptionFailedFormat, cmdText, sid);
        }

        private const string ResponseReceivingFormat = "Start receiving network response packets, the connector NO.{0}";
        public static string LogResponseReceiving(long? sid)
        {
            return string.Format(ResponseReceivingFormat, sid);
        }

        private const string ResponseReceivedFormat = "Received network response packet type num: {0}, the connector NO.{1}";
        public static string LogResponseReceived(int typeNum, long? sid)
        {
            // The response type number is inserted as a plain decimal int before the connector
            // number.
            return string.Format(ResponseReceivedFormat, typeNum, sid);
        }

        private const string ResponseReturnErrorFormat = "Received network response packet and return an result with errors information: {0}, the connector NO.{1}";
        public static string LogResponseReturnError(string error, long? sid)
        {
            // The error text is inserted verbatim ahead of the connector number.
            return string.Format(ResponseReturnErrorFormat, error, sid);
        }

        private const string StartExecutingSQLFormat = "Start executing in the '{0}' method with SQL content: {1} , the connector NO.{2}";
        public static string LogStartExecutingSQL(string method, string cmdText, long? sid)
        {
            // Method name, SQL text and connector number fill arguments 0, 1 and 2.
            return string.Format(StartExecutingSQLFormat, method, cmdText, sid);
        }

        private const string ExecutedSQLExceptionFormat = "Failed executed in the '{0}' method with SQL content: {1} , the connector NO.{2}";
        public static string LogExecutedSQLException(string method, string cmdText, long? sid)
        {
            // This uses the same argument layout as LogStartExecutingSQL, with failure wording.
            return string.Format(ExecutedSQLExceptionFormat, method, cmdText, sid);
        }

        private const string ConnectionDisposedFormat = "The current connection is disposed, the connector NO.{0}";
        public static string LogConnectionDisposed(long? sid)
        {
            return string.Format(ConnectionDisposedFormat, sid);
        }

        /// <summary>
        /// Unlike the other formats, this one is exposed publicly as a property, and
        /// LogConnectionHadOpened formats it with the connector number.
        /// </summary>
        public static string ConnectionHadOpenedFormat
        {
            get { return "The current connection NO.{0} had opened"; }
        }
        public static string LogConnectionHadOpened(long? sid)
        {
            return string.Format(ConnectionHadOpenedFormat, sid);
        }

        private const string FormatFailedExceptionFormat = "String formatting exception occurred while logging, the format message: {0}, args: {1}";
        /// <summary>
        /// The message is passed as an argument rather than used as the format, so braces in msg
        /// cannot cause another format error here.
        /// </summary>
        public static string LogFormatFailedException(string msg, params object[] args)
        {
            // A null or empty args array produces the word "null" in the args slot.
            if (null != args && args.Length > 0)
            {
                // Rent with the default capacity reuses this thread's cached builder when one is
                // available.
                var msgargs = StringBuilderCached.Rent();
                foreach (var item in args)
                {
                    // Null items are skipped entirely, and each kept item is followed by a space,
                    // so (1, null, "x") yields "1 x ".
                    if (null != item)
                    {
                        msgargs.Append(item.ToString()); msgargs.Append(' ');
                    }
                }
                // ToStringAndReturn puts the builder back into the per-thread cache, so msgargs
                // must not be used after this line.
                var msgstr = msgargs.ToStringAndReturn();
                return string.Format(FormatFailedExceptionFormat, msg, msgstr);
            }
            else
            {
                return string.Format(FormatFailedExceptionFormat, msg, "null");
            }
        }

        private const string DbReaderParseCompletedFormat = "当前 '{0}' 响应数据包结果集解析完成, the connector NO.{1}";
        public static string LogDbReaderParseCompleted(string dbReader, long? sid)
        {
            // The reader name and connector number become arguments 0 and 1.
            return string.Format(DbReaderParseCompletedFormat, dbReader, sid);
        }

        public static string LogAuthenticationSM3Request
        {
            // This text is a literal, so it is not looked up in resources and cannot be localized.
            get { return "Server requested SM3 password authentication."; }
        }
    }
}
