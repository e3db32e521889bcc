using Microsoft.AspNetCore.Http;

namespace SyviRa.Api.Services;

/// <summary>The debugger-friendly project source bundled into each bundle version.</summary>
public static class BundleSource
{
    public const string FolderName = "src";

    // A request into the source mirror lives under src/ (/bundles/{pid}/src/{path}).
    public static bool IsSourceRequest(PathString path)
    {
        // A null path becomes an empty string, giving zero segments, and empty entries are
        // dropped, so "/bundles//x/src" still counts src as the third segment.
        var segments = (path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
        return segments.Length >= 3
            && segments[0].Equals("bundles", StringComparison.OrdinalIgnoreCase)
            && segments[2].Equals(FolderName, StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsSourceEntry(string relativePath)
    {
        // Backslashes are normalized first so Windows-style entries like "src\a.cs" match the same
        // as "src/a.cs".
        var top = relativePath.Replace('\\', '/').TrimStart('/').Split('/')[0];
        return top.Equals(FolderName, StringComparison.OrdinalIgnoreCase);
    }

    // Clears a working build: root files (kept current with the model's state) + the incremental folders,
    // while leaving the src folder's mirrored files in place for source-map continuity.
    public static void ClearBuild(string bundleDir)
    {
        // A missing directory is a no-op, so clearing a never-built bundle does not throw.
        if (!Directory.Exists(bundleDir)) return;
        foreach (var f in Directory.EnumerateFiles(bundleDir)) File.Delete(f);
        // Only a top-level folder named src survives; a nested src inside another folder is
        // deleted with its parent.
        foreach (var d in Directory.EnumerateDirectories(bundleDir))
            if (!Path.GetFileName(d).Equals(FolderName, StringComparison.OrdinalIgnoreCase))
                Directory.Delete(d, true);
    }
}
