using System.Text.Json;
using SyviRa.Api.DTOs.Jobs;

namespace SyviRa.Api.Services;

/// <summary>
/// Figures out which generated drawing output belongs to a job or item - the
/// engine's file list never labels the PDF as the item's drawing, so the
/// consumer does this matching here.
/// </summary>
public static class GeneratedDrawings {
    private const string FusionManifestSuffix = ".fusion.json";

    /// <summary>
    /// Picks the item's drawing PDF out of the generated files, whatever
    /// system produced it. A SolidWorks drawing keeps the part's name
    /// exactly, so the "<c>.slddrw</c>" sibling is the signal; Fusion instead
    /// writes prefixed files, so a PDF starting with a manifest's name
    /// followed by "<c>-</c>" is taken as the drawing. The first matching
    /// PDF in the list wins.
    /// </summary>
    public static string? FindDrawingPdf(IEnumerable<string> filePaths) {
        // Blank entries are dropped so the extension and prefix checks never see empty paths.
        var paths = filePaths.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
        var solidWorksDrawings = paths
            .Where(p => string.Equals(Path.GetExtension(p), ".slddrw",
                StringComparison.OrdinalIgnoreCase))
            .Select(p => Path.ChangeExtension(p, null))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // For "C:\out\Part.fusion.json" the prefix is "C:\out\Part-", which matches
        // "C:\out\Part-Sheet1.pdf" but not "C:\out\Part.pdf".
        var fusionDrawingPrefixes = paths
            .Where(p => p.EndsWith(FusionManifestSuffix, StringComparison.OrdinalIgnoreCase))
            .Select(p => p[..^FusionManifestSuffix.Length] + "-")
            .ToList();
        // Only fully qualified paths can match, so relative entries are never returned even when
        // the names match.
        return paths.FirstOrDefault(p =>
            Path.IsPathFullyQualified(p)
            && string.Equals(Path.GetExtension(p), ".pdf", StringComparison.OrdinalIgnoreCase)
            && (solidWorksDrawings.Contains(Path.ChangeExtension(p, null))
                || fusionDrawingPrefixes.Any(prefix =>
                    p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))));
    }

    /// <summary>
    /// True when the output contains a SolidWorks drawing.
    /// </summary>
    public static bool HasSolidWorksDrawing(IEnumerable<string> filePaths) =>
        filePaths.Any(p => string.Equals(Path.GetExtension(p), ".slddrw",
            StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Convenience overload over the `GeneratedFilesJson` column stored on a job
    /// or item.
    /// </summary>
    public static string? FindDrawingPdf(string generatedFilesJson) {
        // A JSON literal null yields an empty list and therefore no drawing, while malformed JSON
        // throws.
        var files = JsonSerializer.Deserialize<List<GeneratedFileDto>>(generatedFilesJson)
            ?? [];
        return FindDrawingPdf(files.Select(f => f.FilePath));
    }
}
