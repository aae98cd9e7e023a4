// A stand-in for the Oscar database server, written for this project's tests and example.
// Names qualified with the schema (and the database) as an Oscar server takes them,
// "OSRDB"."PUBLIC"."T" or PUBLIC.T, which the command builder writes from the row descriptions:
// SQLite knows no such schema, so the qualifiers are dropped before the text goes to it.

using System.Text;
using System.Text.RegularExpressions;

namespace OscarServer;

internal sealed partial class SqlEngine
{
    private static readonly Regex CatalogSchemaQualifier = new(
        @"(?<![\w$"".])(?:(?:""[^""]+""|[A-Za-z_][\w$]*)\s*\.\s*)?(?:""PUBLIC""|PUBLIC)\s*\.\s*(?=[""A-Za-z_])",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>Drops "[catalog.]PUBLIC." in front of names; string literals and comments are left alone.</summary>
    public static string StripSchemaQualifiers(string sql)
    {
        var masked = new StringBuilder(sql);
        foreach (var seg in SqlText.Scan(sql))
        {
            bool literal = seg.Kind == SqlText.SegmentKind.Comment || (seg.Kind == SqlText.SegmentKind.Quoted && sql[seg.Start] == '\'');
            if (literal)
                for (int i = seg.Start; i < seg.Start + seg.Length; i++) masked[i] = '\u0001';
        }
        var result = new StringBuilder(sql.Length);
        int at = 0;
        foreach (Match m in CatalogSchemaQualifier.Matches(masked.ToString()))
        {
            result.Append(sql, at, m.Index - at);
            at = m.Index + m.Length;
        }
        return result.Append(sql, at, sql.Length - at).ToString();
    }
}
