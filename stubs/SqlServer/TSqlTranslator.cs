// Part of the SQL Server stand-in: turns the T-SQL batches the API sends into PostgreSQL SQL by careful text rewriting
// (no full parser). [name] -> "name" (customer tables keep their case in schema dbo), SELECT TOP (n) -> LIMIT n,
// table hints dropped (UPDLOCK/XLOCK -> FOR UPDATE, HOLDLOCK -> FOR SHARE), catalog flags is_x = 0/1 -> false/true,
// OBJECT_ID/HAS_DBACCESS -> the sys functions of SqlCatalog. @name parameters stay as they are (Npgsql binds them);
// statements stay separated by ';'.
using System.Text;
using System.Text.RegularExpressions;

namespace SyviRa.Stubs.SqlServer;

public static class TSqlTranslator
{
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
    private const string Hint = "NOLOCK|READUNCOMMITTED|UPDLOCK|HOLDLOCK|ROWLOCK|PAGLOCK|XLOCK|TABLOCKX?|READPAST|SERIALIZABLE|REPEATABLEREAD|READCOMMITTED(?:LOCK)?";
    private static readonly Regex Kept = new("\u0001(\\d+)\u0002");
    private static readonly Regex Top = new(@"^(SELECT\s+(?:DISTINCT\s+)?)TOP\s*(?:\(\s*([^()]+?)\s*\)|(\d+))\s*", Options);
    private static readonly Regex Hints = new($@"\s*\bWITH\s*\(\s*((?:{Hint})(?:\s*,\s*(?:{Hint}))*)\s*\)", Options);
    private static readonly Regex Flag = new(@"\b((?:\w+\.)?is_\w+)\s*(=|<>|!=)\s*([01])\b", Options);
    private static readonly Regex Call = new(@"\b(OBJECT_ID|HAS_DBACCESS)\s*\(", Options);

    /// <summary>The PostgreSQL text of a T-SQL batch; empty statements are left out.</summary>
    public static string Translate(string tsql)
    {
        var kept = new List<string>();
        var statements = Mask(tsql, kept).Split(';').Select(Statement).Where(text => text.Length > 0);
        return Kept.Replace(string.Join(";\n", statements), match => kept[int.Parse(match.Groups[1].Value)]);
    }

    private static string Statement(string text)
    {
        text = text.Trim();
        string? limit = null, locking = null;
        text = Top.Replace(text, match => { limit = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value; return match.Groups[1].Value; });
        text = Hints.Replace(text, match =>
        {
            var hints = match.Groups[1].Value.ToUpperInvariant();
            locking = hints.Contains("UPDLOCK") || hints.Contains("XLOCK") ? "FOR UPDATE" : hints.Contains("HOLDLOCK") ? locking ?? "FOR SHARE" : locking;
            return "";
        });
        text = Flag.Replace(text, match => $"{match.Groups[1].Value} {match.Groups[2].Value} {(match.Groups[3].Value == "1" ? "true" : "false")}");
        text = Call.Replace(text, match => match.Groups[1].Value.ToUpperInvariant() == "OBJECT_ID" ? "sys.object_id(" : "sys.has_dbaccess(");
        if (limit is not null) text += " LIMIT " + limit;
        if (locking is not null && text.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase)) text += " " + locking;
        return text;
    }

    /// <summary>
    /// Replaces string literals and quoted names by numbered marks (their PostgreSQL form goes into <paramref name="kept"/>)
    /// and comments by a space, so the rewriting above never looks inside them.
    /// </summary>
    private static string Mask(string sql, List<string> kept)
    {
        var text = new StringBuilder(sql.Length);
        for (var i = 0; i < sql.Length; i++)
        {
            var c = sql[i];
            var next = i + 1 < sql.Length ? sql[i + 1] : '\0';
            if (c == '-' && next == '-') { while (i < sql.Length && sql[i] != '\n') i++; text.Append(' '); continue; }
            if (c == '/' && next == '*') { var end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = end < 0 ? sql.Length : end + 1; text.Append(' '); continue; }
            if (c is '\'' or '[' or '"')
            {
                var close = c == '[' ? ']' : c;
                var value = new StringBuilder();
                for (i++; i < sql.Length; i++)
                {
                    if (sql[i] == close && (i + 1 >= sql.Length || sql[i + 1] != close)) break;
                    if (sql[i] == close) i++;
                    value.Append(sql[i]);
                }
                kept.Add(c == '\'' ? "'" + value.Replace("'", "''") + "'" : "\"" + value.Replace("\"", "\"\"") + "\"");
                text.Append('\u0001').Append(kept.Count - 1).Append('\u0002');
                continue;
            }
            text.Append(c);
        }
        return text.ToString();
    }
}
