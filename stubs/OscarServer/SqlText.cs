// A stand-in for the Oscar database server, written for this project's tests and example.
// Quote- and comment-aware handling of SQL text: splitting on top-level ';', the first keyword,
// rewrites applied to code only (never inside literals), and parameter markers.

using System.Text;
using System.Text.RegularExpressions;

namespace OscarServer;

/// <summary>A parameter marker of a statement: "" for '?', the name for ':name'; Index is 1-based.</summary>
internal sealed record Marker(string Name, int Index, int Position);

internal static class SqlText
{
    internal enum SegmentKind { Code, Quoted, Comment }

    internal readonly record struct Segment(SegmentKind Kind, int Start, int Length);

    /// <summary>Cuts the text into code, quoted ('..', "..", `..`) and comment (--, /* */) parts.</summary>
    public static List<Segment> Scan(string sql)
    {
        var result = new List<Segment>();
        int i = 0, codeStart = 0, n = sql.Length;
        void FlushCode(int end)
        {
            if (end > codeStart) result.Add(new Segment(SegmentKind.Code, codeStart, end - codeStart));
        }
        while (i < n)
        {
            char c = sql[i];
            if (c == '\'' || c == '"' || c == '`')
            {
                FlushCode(i);
                int start = i++;
                while (i < n)
                {
                    if (sql[i] == c)
                    {
                        if (i + 1 < n && sql[i + 1] == c) { i += 2; continue; }
                        i++;
                        break;
                    }
                    i++;
                }
                result.Add(new Segment(SegmentKind.Quoted, start, i - start));
                codeStart = i;
            }
            else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
            {
                FlushCode(i);
                int start = i;
                while (i < n && sql[i] != '\n') i++;
                result.Add(new Segment(SegmentKind.Comment, start, i - start));
                codeStart = i;
            }
            else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
            {
                FlushCode(i);
                int start = i;
                int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? n : end + 2;
                result.Add(new Segment(SegmentKind.Comment, start, i - start));
                codeStart = i;
            }
            else
            {
                i++;
            }
        }
        FlushCode(n);
        return result;
    }

    /// <summary>Splits on ';' outside quotes and comments; empty pieces are dropped.</summary>
    public static List<string> Split(string sql)
    {
        var parts = new List<string>();
        int start = 0;
        foreach (var seg in Scan(sql))
        {
            if (seg.Kind != SegmentKind.Code) continue;
            for (int i = seg.Start; i < seg.Start + seg.Length; i++)
            {
                if (sql[i] == ';')
                {
                    parts.Add(sql.Substring(start, i - start));
                    start = i + 1;
                }
            }
        }
        parts.Add(sql.Substring(start));
        return parts.Where(p => !IsEmpty(p)).Select(p => p.Trim()).ToList();
    }

    /// <summary>True when the text holds only white space and comments.</summary>
    public static bool IsEmpty(string sql) => StripLeadingComments(sql).Length == 0;

    /// <summary>The text without the white space and comments in front of it.</summary>
    public static string StripLeadingComments(string sql)
    {
        int i = 0;
        while (true)
        {
            while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
            if (i + 1 < sql.Length && sql[i] == '-' && sql[i + 1] == '-')
            {
                while (i < sql.Length && sql[i] != '\n') i++;
            }
            else if (i + 1 < sql.Length && sql[i] == '/' && sql[i + 1] == '*')
            {
                int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? sql.Length : end + 2;
            }
            else
            {
                break;
            }
        }
        return sql.Substring(i);
    }

    /// <summary>First word of the statement in upper case ("" when none); leading '(' are skipped.</summary>
    public static string FirstWord(string sql)
    {
        var s = StripLeadingComments(sql).TrimStart('(', ' ', '\t', '\r', '\n');
        var m = Regex.Match(s, @"^[A-Za-z_]+");
        return m.Success ? m.Value.ToUpperInvariant() : "";
    }

    /// <summary>Applies a rewrite to the code parts only; literals and comments are kept as they are.</summary>
    public static string RewriteCode(string sql, Func<string, string> rewrite)
    {
        var sb = new StringBuilder(sql.Length + 16);
        foreach (var seg in Scan(sql))
        {
            var text = sql.Substring(seg.Start, seg.Length);
            sb.Append(seg.Kind == SegmentKind.Code ? rewrite(text) : text);
        }
        return sb.ToString();
    }

    private static readonly Regex MarkerRe = new(@"(?<![:\w])(?:\?(?<qn>\d+)?|:(?<name>[A-Za-z_][A-Za-z0-9_]*)|\$(?<num>\d+))", RegexOptions.CultureInvariant);

    /// <summary>
    /// Replaces the parameter markers ('?', '?n', ':name', '$n') in code parts with SQLite's
    /// "@pN". Every '?' is a new parameter; a repeated ':name' is the same one.
    /// </summary>
    public static string RewriteMarkers(string sql, out List<Marker> markers)
    {
        var found = new List<Marker>();
        var byName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        int next = 0;
        var sb = new StringBuilder(sql.Length + 16);
        foreach (var seg in Scan(sql))
        {
            var text = sql.Substring(seg.Start, seg.Length);
            if (seg.Kind != SegmentKind.Code)
            {
                sb.Append(text);
                continue;
            }
            sb.Append(MarkerRe.Replace(text, m =>
            {
                int index;
                string name;
                if (m.Groups["name"].Success)
                {
                    name = m.Groups["name"].Value;
                    if (!byName.TryGetValue(name, out index))
                    {
                        index = ++next;
                        byName[name] = index;
                        found.Add(new Marker(name, index, seg.Start + m.Index));
                    }
                }
                else if (m.Groups["num"].Success || m.Groups["qn"].Success)
                {
                    index = int.Parse(m.Groups["num"].Success ? m.Groups["num"].Value : m.Groups["qn"].Value);
                    name = "";
                    if (found.All(f => f.Index != index)) found.Add(new Marker(name, index, seg.Start + m.Index));
                    next = Math.Max(next, index);
                }
                else
                {
                    index = ++next;
                    found.Add(new Marker("", index, seg.Start + m.Index));
                }
                return "@p" + index;
            }));
        }
        markers = found.OrderBy(f => f.Index).ToList();
        return sb.ToString();
    }

    /// <summary>Splits a list on top-level commas (outside quotes and parentheses).</summary>
    public static List<string> SplitList(string text)
    {
        var items = new List<string>();
        int depth = 0, start = 0;
        foreach (var seg in Scan(text))
        {
            if (seg.Kind != SegmentKind.Code) continue;
            for (int i = seg.Start; i < seg.Start + seg.Length; i++)
            {
                char c = text[i];
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ',' && depth == 0)
                {
                    items.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
        }
        var last = text.Substring(start).Trim();
        if (last.Length > 0 || items.Count > 0) items.Add(last);
        return items;
    }

    /// <summary>An identifier without its double quotes.</summary>
    public static string Unquote(string name)
    {
        name = name.Trim();
        if (name.Length >= 2 && name[0] == '"' && name[^1] == '"') return name.Substring(1, name.Length - 2).Replace("\"\"", "\"");
        return name;
    }
}
