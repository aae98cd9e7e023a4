/*
 * Rewrites SQL command text so that each parameter placeholder (@name, :name or ?) becomes a
 * positional "?", and records the name of each placeholder in order. ParseSql first blanks out
 * quoted literals, "--" comments and "::" casts with spaces of equal length, so regex match
 * positions still line up with the original text, then cuts the original text into the pieces
 * between placeholders. Those pieces and names are shared state. GetParsedSql,
 * BindParameterTypesIntoSql and GetSql rebuild text from them, so ParseSql must run first.
 * ParseSql also flags whether the text holds several statements or starts as a query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OscarClient
{
    internal class OscarSqlParser
    {
        public string CommandText { get; private set; }
        public string ParsedCommandText { get; private set; }
        public int ParamCount
        {
            // Counts placeholder occurrences, not distinct names, so "@a + @a" gives 2.
            get { return m_ArgumentNames.Count; }
        }
        internal Boolean IsMultiStatement { get; private set; }
        internal Boolean IsSelectStatement { get; private set; }

        /// <summary>
        /// Matches a single- or double-quoted run with no escape handling, so "'it''s'" is seen as
        /// two adjacent literals.
        /// </summary>
        private const String QUOTE_PATTERN = @"(['][^']*['])|([""][^""]*[""])";
        /// <summary>
        /// An @ preceded by a letter, digit or underscore is not a parameter, so "a@b" is left
        /// alone. A ":" has no such guard, which is why "::" casts are blanked before matching.
        /// </summary>
        private const String ARG_NAME_PATTERN = @"((?<![a-z0-9A-Z_])[@][a-z0-9A-Z_][a-z0-9A-Z_.]*)|([:][a-z0-9A-Z_][a-z0-9A-Z_.]*)";
        private const String ARG_NONNAME_PATTERN = @"([?])";
        private const String ARG_PATTERN = @"((?<![a-z0-9A-Z_])[@][a-z0-9A-Z_][a-z0-9A-Z_.]*)|([:][a-z0-9A-Z_][a-z0-9A-Z_.]*)|([?])";
        /// <summary>
        /// Without RegexOptions.Singleline "." stops at a newline, so each match runs from "--" to
        /// the end of that line only.
        /// </summary>
        private const String NOTES_PATTERN = @"[-][-].*";

        /// <summary>
        /// After ParseSql finds any placeholder, this holds one more entry than m_ArgumentNames:
        /// the text before each placeholder plus the tail after the last one.
        /// </summary>
        private readonly List<String> m_ArgumentNames = new List<String>();
        private readonly List<Char[]> m_Segments = new List<Char[]>();
        /// <summary>
        /// Function openers that trigger an explicit "::type" cast on a parameter passed directly
        /// after them in BindParameterTypesIntoSql.
        /// </summary>
        private static readonly String[] PrepareFunctionMethods = new String[] { "INT4_TO_IPV4(", "IPV4_TO_INT4(", "STR_TO_DATE(", "TO_ASCII(", "TO_CHAR(", "TO_DATE(", "TO_HEX(", "TO_NUMBER(", "TO_TIMESTAMP(", "TO_TIMESTAMP_TZ(" };

        public OscarSqlParser() { }

        public void ParseSql(String sql)
        {
            ParsedCommandText = String.Empty;
            CommandText = sql;

            m_ArgumentNames.Clear();
            m_Segments.Clear();

            // Empty or blank text leaves both lists empty and ParsedCommandText empty.
            if (CommandText.IsNullOrWhiteSpace()) { return; }

            int startPos = 0;
            int length;

            int capacity = CommandText.Length;

            StringBuilder buffer = new StringBuilder(capacity);
            StringBuilder sqlStr = new StringBuilder(CommandText);

            // Each literal is replaced by the same number of spaces, so "x='@a'" keeps its length
            // and its @a is no longer found as a parameter.
            foreach (Match match in Regex.Matches(CommandText, QUOTE_PATTERN))
            {
                length = match.Index - startPos;
                Char[] segment = new Char[length];
                sqlStr.CopyTo(startPos, segment, 0, length);

                buffer.Append(segment);

                int endPos = match.Index + match.Length;
                length = match.Length;

                buffer.Append(' ', length);

                startPos = endPos;
            }

            length = capacity - startPos;
            {
                Char[] segment = new Char[length];
                sqlStr.CopyTo(startPos, segment, 0, length);

                buffer.Append(segment);

                startPos = 0;
                length = 0;

                StringBuilder notesTrimTxt = new StringBuilder(capacity);
                // Matches against the text with literals already blanked, so a "--" inside quotes
                // does not start a comment.
                foreach (Match match in Regex.Matches(buffer.ToString(), NOTES_PATTERN))
                {
                    length = match.Index - startPos;
                    Char[] segment2 = new Char[length];
                    buffer.CopyTo(startPos, segment2, 0, length);

                    notesTrimTxt.Append(segment2);

                    int endPos = match.Index + match.Length;
                    length = match.Length;

                    notesTrimTxt.Append(' ', length);

                    startPos = endPos;
                }

                length = capacity - startPos;
                {
                    Char[] segment3 = new Char[length];
                    buffer.CopyTo(startPos, segment3, 0, length);

                    notesTrimTxt.Append(segment3);

                    startPos = 0;
                    length = 0;

                    // Blanking "::" to two spaces stops "col::int4" from yielding a ":int4"
                    // parameter, and the length still matches the original.
                    var sb = notesTrimTxt.Replace("::", "  ").ToString();
                    // Trailing semicolons are dropped first, so "SELECT 1;" is not treated as
                    // multi-statement.
                    var sbMultiStatement = sb.TrimEnd(';');
                    if (sbMultiStatement.Contains(";"))
                    {
                        IsMultiStatement = ParseMultiStatement(sbMultiStatement);
                    }

                    // With no placeholders the text is used unchanged and no segments are stored.
                    if (!Regex.IsMatch(sb, ARG_PATTERN))
                    {
                        ParsedCommandText = CommandText;
                        IsSelectStatement = ParseSelectStatement(ParsedCommandText);
                    }
                    else
                    {
                        foreach (Match match in Regex.Matches(sb, ARG_PATTERN))
                        {
                            length = match.Index - startPos;
                            Char[] segment4 = new Char[length];
                            // Segments are copied from the original text, not the masked one, so
                            // literals, comments and casts survive in the output. For "a=@x AND
                            // b=':y'" the segments are "a=" and " AND b=':y'".
                            sqlStr.CopyTo(startPos, segment4, 0, length);
                            m_Segments.Add(segment4);

                            startPos = match.Index + match.Length;
                            // Both branches add the name without its @ or :. A ? contributes an
                            // empty name.
                            if (m_ArgumentNames.Contains(match.Value.Substring(1)))
                            {
                                m_ArgumentNames.Add(match.Value.Substring(1));
                            }
                            else if (Regex.IsMatch(match.Value, ARG_NONNAME_PATTERN))
                            {
                                m_ArgumentNames.Add(String.Empty);
                            }
                            else
                            {
                                m_ArgumentNames.Add(match.Value.Substring(1));
                            }
                        }

                        length = capacity - startPos;
                        Char[] segment5 = new Char[length];
                        sqlStr.CopyTo(startPos, segment5, 0, length);

                        m_Segments.Add(segment5);

                        // Joins the segments with "?", turning the example above into "a=? AND
                        // b=':y'".
                        ParsedCommandText = GetParsedSql();
                        IsSelectStatement = ParseSelectStatement(ParsedCommandText);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for block bodies (DO, BEGIN, DECLARE, CREATE [OR REPLACE]
        /// PROCEDURE/FUNCTION), whose inner semicolons do not separate statements. It checks before
        /// and after stripping literals and comments, because either could hide the leading
        /// keyword.
        /// </summary>
        private static Boolean ParseMultiStatement(String sql)
        {
            String statement = sql.Trim(new[] { ';', ' ', '\n', '\r', '\t' });

            if (Regex.IsMatch(statement, @"(^\bDO\b\s+\bBEGIN\b\s+)|(^\bDO\b\s+\bDECLARE\b\s+)|(^\bBEGIN\b\s+)|(^\bDECLARE\b\s+)|(^\bCREATE\b\s+(\bOR\b\s+\bREPLACE\b\s+)?\bPROCEDURE\b\s+)|(^\bCREATE\b\s+(\bOR\b\s+\bREPLACE\b\s+)?\bFUNCTION\b\s+)", RegexOptions.IgnoreCase))
            {
                return false;
            }

            statement = Regex.Replace(statement, @"('[^']*')|(""[^""]*"")", String.Empty);
            statement = Regex.Replace(statement, NOTES_PATTERN, String.Empty, RegexOptions.Multiline);
            statement = Regex.Replace(statement, @"/\*[\s\S]*?\*/", String.Empty, RegexOptions.Singleline);
            statement = statement.Trim(new[] { ';', ' ', '\n', '\r', '\t' });

            if (Regex.IsMatch(statement, @"(^\bDO\b\s+\bBEGIN\b\s+)|(^\bDO\b\s+\bDECLARE\b\s+)|(^\bBEGIN\b\s+)|(^\bDECLARE\b\s+)|(^\bCREATE\b\s+(\bOR\b\s+\bREPLACE\b\s+)?\bPROCEDURE\b\s+)|(^\bCREATE\b\s+(\bOR\b\s+\bREPLACE\b\s+)?\bFUNCTION\b\s+)", RegexOptions.IgnoreCase))
            {
                return false;
            }

            // A ";" at position 0 cannot remain after trimming, so this is true only when a
            // semicolon sits between two pieces of text.
            if (statement.IndexOf(";") > 0)
            {
                return true;
            }

            return false;
        }

        private Boolean ParseSelectStatement(String sql)
        {
            // Leading "(" is skipped so "(SELECT ...) UNION ..." still counts as a query.
            String statement = sql.TrimStart(new[] { ' ', ';', '\n', '\r', '\t', '(' });

            return ((statement.StartsWith("SELECT", StringComparison.InvariantCultureIgnoreCase) || statement.StartsWith("WITH", StringComparison.InvariantCultureIgnoreCase)));
        }

        public bool InvalidCommandText
        {
            // True when CommandText has non-whitespace content.
            get { return (!(CommandText.IsNullOrWhiteSpace())); }
        }

        public void BindParameterTypesIntoSql(OscarParameterCollection parameters)
        {
            Boolean isPrepareFunctionExist = false;
            int paramCount = m_Segments.Count - 1;

            // Passes only when ParseSql found placeholders; otherwise the segment list is empty,
            // paramCount is -1 and the names list is empty.
            if (paramCount != m_ArgumentNames.Count) { return; }

            for (int i = 0; i < paramCount; i++)
            {
                String beforeStr = new String(m_Segments[i]).TrimEnd(new[] { ' ', '\n', '\r', '\t' });
                // Trailing whitespace is trimmed, so "TO_CHAR( @d" still matches "TO_CHAR(" when
                // the check is made.
                if (PrepareFunctionMethods.Any(u => beforeStr.EndsWith(u, StringComparison.OrdinalIgnoreCase)))
                {
                    isPrepareFunctionExist = true;
                    String paramname = m_ArgumentNames[i];
                    String afterStr = new String(m_Segments[i + 1]);

                    // Parameter names are compared exactly against the stored name without its
                    // prefix. A ? has an empty name, and with no match dtStr stays empty and
                    // nothing is added.
                    var param = parameters.FirstOrDefault(u => u.ParameterName == paramname);
                    String dtStr = (param?.OscarDbType.ToString().ToLower()) ?? String.Empty;

                    // For a type whose lower-cased name is T, the segment ")" becomes "::T)". A
                    // segment that already starts with "::" is left as is.
                    if (!afterStr.StartsWith("::", StringComparison.OrdinalIgnoreCase) && (!dtStr.IsNullOrWhiteSpace()))
                        m_Segments[i + 1] = ("::" + dtStr + afterStr).ToArray();
                }
            }

            // Only CommandText is rebuilt. ParsedCommandText keeps its earlier value.
            if (isPrepareFunctionExist) { CommandText = GetSql(); }
        }

        public string GetParamName(int index)
        {
            return m_ArgumentNames[index];
        }

        private string GetParsedSql()
        {
            StringBuilder buffer = new StringBuilder();
            foreach (Char[] item in m_Segments) buffer.Append(item).Append("?");

            // Drops the "?" appended after the last segment. This is safe only because callers
            // reach here with at least one segment.
            buffer.Remove(buffer.Length - 1, 1);

            return buffer.ToString();
        }

        private string GetSql()
        {
            StringBuilder buffer = new StringBuilder();

            int paramCount = m_Segments.Count - 1;
            for (int i = 0; i < paramCount; i++)
            {
                Char[] tmpSegment = m_Segments[i];
                String tmpName = m_ArgumentNames[i];

                // Named parameters are written back with "@", so a ":name" in the input comes out
                // as "@name".
                buffer.Append(tmpSegment).Append(tmpName.IsNullOrWhiteSpace() ? "?" : "@" + tmpName);
            }

            buffer.Append(m_Segments[paramCount]);
            return buffer.ToString();
        }

        public override string ToString()
        {
            return CommandText;
        }
    }
}
