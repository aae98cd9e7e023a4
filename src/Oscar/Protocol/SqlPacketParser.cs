/*
 * Classifies one SQL string and decides which request packet the driver should send for it. The
 * constructor does all the work. It first calls TryParseSql, which trims and uppercases the text,
 * strips literals, line breaks and comments, and sorts the result into a SqlStatementType. It then
 * combines that type with the protocol version, the presence of a queryId, fetchSize and array
 * binding to set PacketType. On prepared-plan paths it encodes the plan name and SQL with the
 * connector's backend encoding, consults the connector's plan cache, and records new plans on
 * LastRequest. The results are read back from the get-only properties.
 */
using System.Data.OscarClient.Oscar.Protocol.RequestMessage;
using System.Text.RegularExpressions;

namespace System.Data.OscarClient.Oscar.Protocol
{
    /// <summary>
    /// SQL语句处理解析类
    /// </summary>
    class SqlPacketParser
    {
        private readonly string m_SQL;


        /// <summary>
        /// All results are fixed here, and the constructor can mutate innerConnector.LastRequest,
        /// so building a parser for the same SQL twice may register the plan twice.
        /// </summary>
        public SqlPacketParser(OscarConnector innerConnector, string sql, byte[] queryId, int fetchSize, bool isArrayBind)
        {
            this.m_SQL = sql;
            // Under PROTOCOL_V1 the SQL is not parsed at all, so Statement keeps its default value
            // and the plan and byte properties stay null.
            if (innerConnector.ProtocolVersion == ProtocolVersion.PROTOCOL_V1)
            {
                this.PacketType = PacketTypes.QUERY_V1;
                return;
            }
            // TryParseSql returns false only when nothing is left after trimming, for example "  (
            // )  ". Malformed PREPARE text throws from inside TryParseSql instead.
            if (!this.TryParseSql(sql)) throw new OscarException($"Sql Statement to parse Failed, Sql: {sql}.");
            switch (this.Statement)
            {
                // Import statements and DO BEGIN / DO DECLARE blocks are sent as plain version-2
                // queries.
                case SqlStatementType.ImportStatement:
                case SqlStatementType.AnonymousStatement:
                    this.PacketType = PacketTypes.QUERY_V2; break;
                case SqlStatementType.SelectStatement:
                    // The outcomes for a plain select are: no queryId and fetchSize 50 gives
                    // SELECT_FETCH; a queryId and fetchSize 50 gives FETCH_MORE; fetchSize 0 gives
                    // QUERY_V2 in either case.
                    if (queryId == null)
                    {
                        this.PacketType = fetchSize > 0 ? PacketTypes.SELECT_FETCH : PacketTypes.QUERY_V2;
                    }
                    else this.PacketType = fetchSize > 0 ? PacketTypes.FETCH_MORE : PacketTypes.QUERY_V2;
                    break;
                case SqlStatementType.PrepareSelectStatement:
                    if (fetchSize > 0)
                    {
                        // When a queryId is supplied, the fetch continues by id and the plan cache
                        // is not consulted, so no bytes are encoded on this path.
                        if (queryId != null)
                        {
                            this.PacketType = PacketTypes.FETCH_MORE;
                        }
                        else if (innerConnector.QueryPlanTryGet(this.QueryCmd, out var queryPlanName, out var rdesc))
                        {
                            // On a cache hit, the cached row description is stored on LastRequest
                            // and the cached plan name replaces the one parsed from the PREPARE
                            // text. Only the plan name is sent, and CmdBytes stays null.
                            innerConnector.LastRequest.RowDescription = rdesc;
                            this.PacketType = PacketTypes.EXECUTE_FETCH;
                            this.QueryPlanName = queryPlanName;
                            this.QueryPlanBytes = innerConnector.Encodings.Backend.GetBytes(this.QueryPlanName);
                        }
                        else
                        {
                            // On a cache miss, CmdBytes encodes m_SQL, which is the whole input
                            // including the "PREPARE name AS" prefix, not only QueryCmd. The
                            // SQL-to-plan pair is then registered on LastRequest.
                            this.PacketType = PacketTypes.PREPARE_EXECUTE_FETCH;
                            this.QueryPlanBytes = innerConnector.Encodings.Backend.GetBytes(this.QueryPlanName);
                            this.CmdBytes = innerConnector.Encodings.Backend.GetBytes(this.m_SQL);
                            innerConnector.LastRequest.Add(this.QueryCmd, this.QueryPlanName);
                        }
                    }
                    else
                    {
                        // With fetchSize 0 or less, no cache lookup happens; array binding
                        // switches between the batch and single-row prepare packets.
                        this.PacketType = isArrayBind ? PacketTypes.PREPARE_BATCH : PacketTypes.PREPARE_EXECUTE;
                        this.QueryPlanBytes = innerConnector.Encodings.Backend.GetBytes(this.QueryPlanName);
                        this.CmdBytes = innerConnector.Encodings.Backend.GetBytes(this.m_SQL);
                        innerConnector.LastRequest.Add(this.QueryCmd, this.QueryPlanName);
                    }
                    break;
                case SqlStatementType.PrepareStatement:
                    // Prepared non-select statements always send the full text and plan name and
                    // register the pair, whatever the fetch size is.
                    this.PacketType = isArrayBind ? PacketTypes.PREPARE_BATCH : PacketTypes.PREPARE_EXECUTE;
                    this.QueryPlanBytes = innerConnector.Encodings.Backend.GetBytes(this.QueryPlanName);
                    this.CmdBytes = innerConnector.Encodings.Backend.GetBytes(this.m_SQL);
                    innerConnector.LastRequest.Add(this.QueryCmd, this.QueryPlanName);
                    break;
                case SqlStatementType.QueryPlanStatement:
                    // If the connector knows no SQL for this plan name, the packet is sent by name
                    // alone, as EXECUTE, or as BATCH under array binding.
                    if (!innerConnector.QueryPlanTryGetSql(this.QueryPlanName, out var planSql))
                    {
                        this.PacketType = isArrayBind ? PacketTypes.BATCH : PacketTypes.EXECUTE;
                        this.QueryPlanBytes = innerConnector.Encodings.Backend.GetBytes(this.QueryPlanName);
                    }
                    else
                    {
                        // QueryCmd is replaced by the plan's stored SQL so that IsSelectStatement
                        // can test what the plan actually runs.
                        this.QueryCmd = planSql;
                        if (this.IsSelectStatement() && fetchSize > 0)
                        {
                            if (queryId != null)
                            {
                                // This break leaves the switch with QueryPlanBytes unset, since
                                // FETCH_MORE uses the queryId instead.
                                this.PacketType = PacketTypes.FETCH_MORE;
                                break;
                            }
                            if (innerConnector.QueryPlanTryGet(this.QueryCmd, out var queryPlanName, out var rdesc))
                            {
                                innerConnector.LastRequest.RowDescription = rdesc;
                                // The plan bytes come from QueryPlanName, which is the name taken
                                // from the input text, while the row description comes from the
                                // cache entry keyed by the plan's SQL.
                                this.PacketType = PacketTypes.EXECUTE_FETCH;
                                this.QueryPlanBytes = innerConnector.Encodings.Backend.GetBytes(this.QueryPlanName);
                                break;
                            }
                        }
                        // This is reached when the plan is not a select, when fetchSize is 0 or
                        // less, or when a select has no cached entry.
                        this.PacketType = isArrayBind ? PacketTypes.BATCH : PacketTypes.EXECUTE;
                        this.QueryPlanBytes = innerConnector.Encodings.Backend.GetBytes(this.QueryPlanName);
                    }
                    break;
                // Multi-statement text, CREATE PROCEDURE / FUNCTION bodies (classified as None)
                // and any other type are all sent as one version-2 query.
                case SqlStatementType.MultiStatement:
                case SqlStatementType.CreateStatement:
                default:
                    this.PacketType = PacketTypes.QUERY_V2;
                    break;
            }
        }

        /// <summary>
        /// SQL语句类型
        /// </summary>
        public SqlStatementType Statement { get; private set; }

        /// <summary>
        /// This value is always set on every path before the constructor returns, and
        /// CreateQueryPacket switches on it.
        /// </summary>
        public PacketTypes PacketType { get; private set; }


        /// <summary>
        /// This is set from a bare plan-name input (uppercased), from the NAME group of a PREPARE
        /// statement, or replaced from the connector's cache on an execute-fetch hit.
        /// </summary>
        public string QueryPlanName { get; private set; }
        /// <summary>
        /// This holds the text after "AS" in a PREPARE statement, or the stored SQL of a known
        /// plan. It is null for other statement kinds.
        /// </summary>
        public string QueryCmd { get; private set; }

        /// <summary>
        /// This stays null for QUERY_V1, QUERY_V2, SELECT_FETCH and FETCH_MORE results.
        /// </summary>
        public byte[] QueryPlanBytes { get; private set; }

        /// <summary>
        /// This is set only on the PREPARE_EXECUTE_FETCH, PREPARE_EXECUTE and PREPARE_BATCH paths.
        /// </summary>
        public byte[] CmdBytes { get; private set; }





        /// <summary>
        /// 匹配引号内的字符串字面量
        /// </summary>
        private const string SEMIINQUOTES = @"('[^']*')|(""[^""]*"")";
        /// <summary>
        /// Runs of newline, carriage return and tab characters are each collapsed into a single
        /// space during step 2 of TryParseSql.
        /// </summary>
        private const string SPECIAL_SYMBOLS = @"[\n\r\t]+";

        /// <summary>
        /// 尝试根据Sql语句进行解析
        /// </summary>
        private bool TryParseSql(string sql)
        {
            // Parentheses and whitespace are trimmed from both ends and the text is uppercased, so
            // " (select 1) " becomes "SELECT 1". Later checks use this copy, while the PREPARE
            // regex runs on the original sql.
            var sql1 = sql.Trim(new[] { ' ', '\n', '\r', '\t', '(', ')' }).ToUpper();
            // Empty text after trimming is the only false result; the constructor turns it into an
            // OscarException.
            if (sql1.Length == 0) return false;
            //A000000569 类型的QueryPlan
            if ((Regex.IsMatch(sql1, @"^^A[\d]+$")))
            {
                //如果是A0000303类型的QueryPlan则不进行后续Sql语句非法字符的处理
                this.Statement = SqlStatementType.QueryPlanStatement;
                // The name is stored uppercased, so " a0001 " becomes "A0001". Only an A followed
                // by digits alone matches: "A12" qualifies, while "A12X" falls through to the
                // later checks.
                this.QueryPlanName = sql1;
                return true;
            }
            //PREPARE A0000341 AS SELECT M1.AI_LOGID, 856, M1.LOGONNAME, M1.LOGONPWD, M1.NAME, M1.LOGONIDM FROM SYS.MENU1 M1 WHERE (:V0=0 AND :V1='')
            if (sql1.StartsWith("PREPARE "))
            {
                // The regex is case-insensitive and allows an optional DO after AS. NAME is one
                // word and SQL takes the rest of the text, so "PREPARE A1 AS SELECT 1" yields NAME
                // "A1" and SQL "SELECT 1".
                var regex = new Regex(@"(?i)\bPREPARE\s+(?<NAME>(\w+))\s+AS(\s+DO)?\s+(?<SQL>([\S\s]*?))$");
                var match = regex.Match(sql);
                // Once text starts with PREPARE, a failed match throws rather than falling back to
                // other classifications.
                if (!match.Success) throw new OscarException($"Sql Prepare Statement to regex Failed, Sql: {sql}");
                this.QueryPlanName = match.Groups["NAME"].Value;
                this.QueryCmd = match.Groups["SQL"].Value;
                if (this.QueryPlanName.IsNullOrWhiteSpace()) throw new OscarException($"Sql Prepare Statement PlanName is null, Sql: {sql}");
                if (this.QueryCmd.IsNullOrWhiteSpace()) throw new OscarException($"Sql Prepare Statement SQL is null, Sql: {sql}");
                // Because the optional DO is consumed by the regex, "PREPARE A1 AS DO BEGIN ..."
                // leaves QueryCmd starting with BEGIN and is classed as PrepareStatement.
                this.Statement = this.IsSelectStatement() ? SqlStatementType.PrepareSelectStatement : SqlStatementType.PrepareStatement;
                return true;
            }
            // IMPORT is detected before literals and comments are stripped, so their contents
            // cannot change this decision.
            if (sql1.StartsWith("IMPORT ")) { this.Statement = SqlStatementType.ImportStatement; return true; }
            // Literals are removed first so that a ';' or "--" inside quotes is not later mistaken
            // for a statement separator or a comment.
            sql1 = Regex.Replace(sql1, SEMIINQUOTES, string.Empty);                                                 //1:去除引号内容
            sql1 = Regex.Replace(sql1, SPECIAL_SYMBOLS, " ");                                                       //2:去除换行
            sql1 = Regex.Replace(sql1, @"[-][-].*", string.Empty, RegexOptions.Multiline);                          //3:去除单行注释
            sql1 = Regex.Replace(sql1, @"/\*[\s\S]*?\*/", string.Empty, RegexOptions.Singleline);       //4:去除多行注释
            // Trailing semicolons are trimmed here, so "SELECT 1;" counts as a single select and
            // not as a multi-statement.
            sql1 = sql1.Trim(new[] { ' ', ';', '\n', '\r', '\t' });
            // A text starting with DO BEGIN or DO DECLARE is classed as an anonymous block.
            if (sql1.StartsWith("DO BEGIN ") || sql1.StartsWith("DO DECLARE ")) { this.Statement = SqlStatementType.AnonymousStatement; return true; }
            // A WITH query is treated the same way as a SELECT. A select containing " INTO " skips
            // this branch and is classified by the semicolon checks below.
            if (Regex.IsMatch(sql1, @"^\b(SELECT)\b") || sql1.StartsWith("WITH "))
            {
                if (!sql1.Contains(" INTO "))
                {
                    // A semicolon that is still present after trimming means several statements,
                    // for example "SELECT 1; SELECT 2" gives MultiStatement.
                    if (sql1.IndexOf(";") > 0) { this.Statement = SqlStatementType.MultiStatement; return true; }
                    else { this.Statement = SqlStatementType.SelectStatement; return true; }
                }
            }
            // A semicolon at index 0 is impossible at this point, because the trim above removes
            // leading ones.
            if (sql1.IndexOf(';') > 0)
            {
                // Procedure and function definitions contain semicolons in their bodies, so they
                // are classed as None instead of MultiStatement. The constructor sends both types
                // as QUERY_V2.
                if (Regex.IsMatch(sql1, @"(^\bCREATE\b\s+(\bOR\b\s+\bREPLACE\b\s+)?\bPROCEDURE\b\s+)|(^\bCREATE\b\s+(\bOR\b\s+\bREPLACE\b\s+)?\bFUNCTION\b\s+)", RegexOptions.IgnoreCase))
                {
                    this.Statement = SqlStatementType.None;
                    return true;
                }
                else
                {
                    this.Statement = SqlStatementType.MultiStatement;
                    return true;
                }
            }
            // Any other text, such as a single INSERT or UPDATE, gets None and is sent as a
            // version-2 query.
            this.Statement = SqlStatementType.None;
            return true;
        }
        /// <summary>
        /// 是否是SELECT语句
        /// </summary>
        private bool IsSelectStatement()
        {
            // Leading spaces, semicolons, control whitespace and '(' are skipped, so "(select *
            // from t)" counts. A literal space must follow SELECT for the check to pass.
            var sql = this.QueryCmd.TrimStart(new[] { ' ', ';', '\n', '\r', '\t', '(' });
            return sql.StartsWith("SELECT ", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
