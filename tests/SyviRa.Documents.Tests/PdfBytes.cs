using System.Text;
using System.Text.RegularExpressions;

namespace SyviRa.Documents.Tests;

/// <summary>Reads the page count and page sizes straight from a PDF's bytes.</summary>
internal static class PdfBytes
{
    public static string Text(byte[] pdf) => Encoding.Latin1.GetString(pdf);

    public static int PageCount(byte[] pdf) => Regex.Matches(Text(pdf), @"/Type\s*/Page(?![a-zA-Z])").Count;

    public static IReadOnlyList<(double Width, double Height)> MediaBoxes(byte[] pdf) => Regex
        .Matches(Text(pdf), @"/MediaBox\s*\[\s*0\s+0\s+([\d.]+)\s+([\d.]+)\s*\]")
        .Select(m => (double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture),
            double.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture)))
        .ToList();
}
