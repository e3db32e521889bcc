using System.Text.RegularExpressions;

namespace SyviRa.Core.Support;

/// <summary>Leaves secrets out of a diagnostic report before it leaves the machine.</summary>
public static partial class DiagnosticReportSanitizer
{
    public const string Redacted = "[redacted]";

    /// <summary>
    /// Replaces passwords, keys and tokens (key=value and key: value pairs, connection string
    /// passwords, bearer tokens, JWTs, credentials in URLs) and keeps at most maxChars characters.
    /// </summary>
    public static string SanitizeText(string text, int maxChars)
    {
        text = Jwt().Replace(text, Redacted);
        text = Bearer().Replace(text, "$1" + Redacted);
        text = SecretValue().Replace(text, "$1" + Redacted);
        text = UrlCredentials().Replace(text, "$1" + Redacted + "@");
        return text.Length > maxChars ? text[..maxChars] : text;
    }

    [GeneratedRegex(@"\beyJ[A-Za-z0-9_-]+\.[A-Za-z0-9_-]+\.[A-Za-z0-9_-]*")]
    private static partial Regex Jwt();

    [GeneratedRegex(@"(\b(?:Bearer|Basic)\s+)[A-Za-z0-9._~+/=-]+", RegexOptions.IgnoreCase)]
    private static partial Regex Bearer();

    [GeneratedRegex(@"(\b[\w.-]*(?:password|pwd|secret|token|api[_-]?key|licen[cs]e[_-]?key|private[_-]?key|signature)[\w.-]*[""']?\s*[:=]\s*[""']?)[^\s;,""'&]+", RegexOptions.IgnoreCase)]
    private static partial Regex SecretValue();

    [GeneratedRegex(@"(\b[a-z][a-z0-9+.-]*://[^/\s:@]+:)[^@\s/]+@", RegexOptions.IgnoreCase)]
    private static partial Regex UrlCredentials();
}
